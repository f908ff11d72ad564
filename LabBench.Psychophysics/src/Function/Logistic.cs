using System;

namespace LabBench.Psychophysics.Function
{
    public class Logistic : PsychometricFunction
    {
        /// <summary>
        /// Performs a deep-copy of the function
        /// </summary>
        /// <returns>A copy of the function</returns>
        public override PsychometricFunction Clone()
        {
            return new Logistic()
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
            // F(Alpha) = 0.5, and Beta is the steepness.
            return 1.0d / (1.0d + Math.Exp(-this.Beta * (x - this.Alpha)));
        }

        /// <summary>
        /// Calculates the inverse value of the cummulative
        /// density that was calculated the psychometric function
        /// </summary>
        /// <param name="x">The psychometric function value</param>
        /// <returns>The inverse</returns>
        public override double ICDF(double x)
        {
            // Removes the guess and lapse rates. y = 0 or 1 gives an infinite result.
            var y = (x - this.Gamma) / (1.0d - this.Gamma - this.Lambda);
            y = (1 - y) / y;
            return this.Alpha - (Math.Log(y) / this.Beta);
        }
    }
}
