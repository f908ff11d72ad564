using System;

namespace LabBench.Psychophysics.Function
{
	/// <summary>
	/// Represents a Weibul psychometric function
	/// </summary>
	public class Weibull : PsychometricFunction
	{
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new Weibull()
            {
                Alpha  = this.Alpha,
                Beta   = this.Beta,
                Gamma  = this.Gamma,
                Lambda = this.Lambda
            };
        }

        /// <summary>
        /// Calculates the cummulative density from the
        /// psychometric function
        /// </summary>
        /// <param name="x">The function parameter</param>
        /// <returns>The function value</returns>
        public override double F(double x)
		{
			// Negative x is rejected because the power would be NaN.
			if (x < 0)
			{
				throw new ArgumentException("The Weibul definition is not defined for negative x values. If your x values are log transformed you should use the Gumbel psychometric function instead");
			}
			
			// F(Alpha) = 1 - e^-1, about 0.632, and Beta is the shape.
			return 1.0d - Math.Exp(-Math.Pow(x / this.Alpha, this.Beta));
		}

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // y must lie in [0, 1); y = 1 gives infinity.
            double y = (x - this.Gamma) / (1 - this.Gamma - this.Lambda);
            return this.Alpha * Math.Pow(-Math.Log(1.0d - y), 1.0d / this.Beta);
        }
    }
}
