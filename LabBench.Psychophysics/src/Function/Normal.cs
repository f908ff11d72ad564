using System;
using MathNet.Numerics;

namespace LabBench.Psychophysics.Function
{
    /// <summary>
    /// Represents a Normal cummulative density psychometric function
    /// </summary>
    public class Normal : PsychometricFunction
    {
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new Normal()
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
            // Equals the standard normal CDF of Beta * (x - Alpha), so F(Alpha) = 0.5 and Beta
            // acts as 1/sigma.
            return 0.5 * SpecialFunctions.Erfc(-this.Beta*(x-this.Alpha)/Math.Sqrt(2));
        }

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // The argument to ErfInv must lie in (-1, 1), so x must lie strictly between Gamma and
            // 1 - Lambda.
            return this.Alpha - Math.Sqrt(2.0d) * SpecialFunctions.ErfInv(1.0d - 2.0d * ((x - this.Gamma) / (1.0d - this.Gamma - this.Lambda))) / this.Beta;
        }
    }
}
