using System;

namespace LabBench.Psychophysics.Function
{
    /// <summary>
    /// Represents the Gumbel psychometric function
    /// </summary>
    public class Gumbel : PsychometricFunction
    {
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new Gumbel()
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
            // Uses a base-10 exponent, so Beta acts on a log10 scale, and F(Alpha) = 1 - e^-1,
            // about 0.632.
            return 1.0d - Math.Exp(-Math.Pow(10.0d, Beta * (x - Alpha)));
        }

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // The affine map undoes Gamma and Lambda, then subtracts 1, so s = -(1 - y). It is
            // defined only for Gamma < x < 1 - Lambda.
            double s = (x - this.Gamma) / (1 - this.Gamma - this.Lambda) - 1.0d;
            s = Math.Log10(-Math.Log(-s));
            return this.Alpha + s / this.Beta;
        }
    }
}
