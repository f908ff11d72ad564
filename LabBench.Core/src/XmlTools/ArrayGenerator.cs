/*
 * Builds numeric arrays from four script-backed parameters stored as XML attributes. Generate
 * evaluates the n, x0, x1 and base scripts, then picks linear, power-of-base or geometric spacing
 * by Algorithm. The constructor's defaults give 10 points from 0.01 to 1 with base 10.
 */
using System;
using System.Xml.Serialization;

using LabBench.Interface;

using LabBench.Core.Scripting;

namespace LabBench.Core.XmlTools
{
	public class ArrayGenerator
	{
		private readonly CalculatedParameter<double> samples = new CalculatedParameter<double>();
		
		[XmlAttribute("n")]
		public string Samples
		{
			get { return samples.Script; }
			set { samples.Script = value; }
		}
		
		private readonly CalculatedParameter<double> x0 = new CalculatedParameter<double>();
		[XmlAttribute("x0")]
		public string X0
		{
			get { return x0.Script; }
			set { x0.Script = value; }
		}
		
		private readonly CalculatedParameter<double> x1 = new CalculatedParameter<double>();
		[XmlAttribute("x1")]
		public string X1
		{
			get { return x1.Script; }
			set { x1.Script = value; }
		}
	
		private readonly CalculatedParameter<double> baseValue = new CalculatedParameter<double>();
		[XmlAttribute("base")]
		public string BaseValue
		{
			get { return baseValue.Script; }
			set { baseValue.Script = value; }
		}

		[XmlAttribute("type")]
		public ArrayAlgorithm Algorithm { get; set; } = ArrayAlgorithm.Percentwise;
		
		public ArrayGenerator()
		{
			Samples = "10";
			X1 = "1";
			X0 = "0.01";
			BaseValue = "10";
		}
		
		public double[] Generate()
		{

			double[] arr = null;
			
			// Each Execute evaluates its script again, which must happen before its Value is read
			// below.
			samples.Execute("n");
			x0.Execute("x0");
			x1.Execute("x1");
			baseValue.Execute("base");
			
			switch (Algorithm)
			{
				case ArrayAlgorithm.Linspace:
					// The sample count is truncated, so 10.7 gives 10 points.
					arr = Linspace(x0.Value, x1.Value, (int)samples.Value);
					break;
				case ArrayAlgorithm.Logspace:
					arr = Logspace(x0.Value, x1.Value, baseValue.Value, (int)samples.Value);
					break;
				case ArrayAlgorithm.Percentwise:
					arr = Geomspace(x0.Value, x1.Value, (int)samples.Value);
					break;
			}

			// Null when Algorithm matches none of the cases.
			return arr;
		}
		
		protected static double[] Linspace(double x0, double x1, int N)
		{
			double[] arr = new double[N];
			// Example: x0 0, x1 1 and N 5 give a step of 0.25, so 0, 0.25, 0.5, 0.75 and 1. Each
			// point adds to the previous one.
			double Tstep = (x1 - x0) / (N - 1);
			
			arr[0] = x0;
			for(int i=1; i<N; i++)
				arr[i] = arr[i-1] + Tstep;
			
			return arr;
		}
		
		protected static double[] Logspace(double x0, double x1, double B, int N)
		{
			double[] arr = Linspace(x0, x1, N);
			// The linear points are used as exponents, so x0 0, x1 2, B 10 and N 3 give 1, 10 and
			// 100.
			for (int i=0; i<N; i++)
				arr[i] = Math.Pow(B, arr[i]);
			return arr;
		}
		
		protected static double[] Geomspace(double x0, double x1, int N)
		{
			double[] arr = new double[N];
			// The growth ratio takes x0 to x1 in N-1 steps. For example, x0 0.1, x1 10 and N 3
			// gives a ratio of 10, so 0.1, 1 and 10. The last point is set to x1 directly.
			double x = Math.Log(x1/x0)/(N - 1);
			double L = Math.Exp(x) - 1;
			
			arr[0] = x0;
			for(int i=1; i<N-1; i++)
			{
				arr[i] = (L+1)*arr[i-1];
			}
            arr[N-1] = x1;

            return arr;
		}
	}
}
