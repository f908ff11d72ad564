/*
 * Base for psychometric functions. Subclasses supply the core curve F, and CDF scales it between
 * the guess rate Gamma and 1 - Lambda. Response simulates an observer by comparing a random draw
 * against CDF.
 */
using System;
using System.Xml.Serialization;

namespace LabBench.Psychophysics
{
    public abstract class PsychometricFunction
    {
		private Random random = new Random();

		[XmlAttribute("alpha")]
		public double Alpha { get; set; } = 0.0d;

		[XmlAttribute("beta")]
		public double Beta { get; set; } = 1.0d;

		[XmlAttribute("lambda")]
		public double Lambda { get; set; } = 0.0d;

		[XmlAttribute("gamma")]
		public double Gamma { get; set; } = 0.5d;

		public void SetParameters(double alpha, double beta)
		{
			this.Alpha = alpha;
			this.Beta  = beta;
		}

		public double CDF(double x)
		{
			// For example, Gamma 0.5, Lambda 0 and F = 0.5 give 0.75.
			return this.Gamma + (1.0d - this.Gamma - this.Lambda) * this.F(x);
		}

		public double[] CDF(double[] x)
		{
			var retValue = new double[x.Length];
			for (int i = 0; i < x.Length; i++)
				retValue[ i ] = this.CDF(x[ i ]);
			return retValue;
		}

		public abstract PsychometricFunction Clone();

		public abstract double F(double x);
		public abstract double ICDF(double x);

		public virtual double Inverse(double x)
		{
			return 0.0d;
		}

        public bool Response(double x)
        {
            return this.random.NextDouble() < this.CDF(x);
        }
    }
}
