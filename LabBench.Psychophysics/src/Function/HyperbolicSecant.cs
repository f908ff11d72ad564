using System;

namespace LabBench.Psychophysics.Function
{
    public class HyperbolicSecant : PsychometricFunction
    {
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new HyperbolicSecant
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
            // F(Alpha) = (2/pi) * atan(1) = 0.5.
            return (2.0d / Math.PI) * Math.Atan(Math.Exp((Math.PI / 2.0d) * (this.Beta * (x - this.Alpha))));
        }

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // y is the unscaled F value. It must lie in (0, 1), otherwise tan or log goes infinite
            // or NaN.
            var y = (x - this.Gamma) / (1 - this.Gamma - this.Lambda);
            return this.Alpha + (2.0d * Math.Log(Math.Tan((Math.PI * y) / 2.0d)) / (Math.PI * this.Beta));
        }
    }
}
