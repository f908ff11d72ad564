using System;

namespace LabBench.Psychophysics.Function
{
    public class LogQuick : PsychometricFunction
    {
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new LogQuick()
            {
                Alpha = this.Alpha,
                Beta = this.Beta,
                Gamma = this.Gamma,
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
            // Base-2 form: F(Alpha) = 1 - 2^-1 = 0.5.
            return 1.0d - Math.Pow(2.0d, -Math.Pow(10.0d, this.Beta * (x - this.Alpha)));
        }

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // The extra division by ln 2 inverts the base-2 exponent used in F.
            double s = (x - this.Gamma) / (1.0d - this.Gamma - this.Lambda) - 1.0d;
            s = Math.Log10((-Math.Log(-s))/Math.Log(2.0d));
            return this.Alpha + s / this.Beta;
        }
    }
}
