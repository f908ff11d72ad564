using System;

namespace LabBench.Psychophysics.Function
{
	/// <summary>
	/// Represents a Quick psychometric function
	/// </summary>
	public class Quick : PsychometricFunction
	{
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new Quick()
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
			// Negative x would make the fractional power NaN, so it is rejected here.
			if (x < 0)
			{
				throw new ArgumentException("The Quick definition is not defined for negative x values. If your x values are log transformed you should use the LogQuick psychometric function instead");
			}

			// Ratio form: F(Alpha) = 0.5. Alpha must be non-zero.
			return 1.0d - Math.Pow(2.0d, -Math.Pow(x / this.Alpha, this.Beta));
		}

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // The result is NaN unless Gamma <= x < 1 - Lambda.
            var y = (x - this.Gamma) / (1 - this.Gamma - this.Lambda);
            return this.Alpha * Math.Pow(-Math.Log(1.0d - y) / Math.Log(2.0d), 1.0d / this.Beta);
        }
    }
}
