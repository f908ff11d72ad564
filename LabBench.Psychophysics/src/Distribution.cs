/*
 * Holds a discrete joint probability over a grid of threshold (alpha) and log10-slope (beta)
 * values, stored flat, and carries out the Bayesian steps the Psi method needs. These steps are
 * the probability of a positive response at an intensity, the two posteriors after a positive or a
 * negative response, and the Shannon entropy. Each quantity has two paths: one evaluates the
 * psychometric function directly and one reads a precomputed Lookup table indexed by intensity.
 * The direct paths write Alpha and Beta into the shared function object, so overlapping calls on
 * the same function interfere.
 */
using System;
using System.Collections.Generic;

namespace LabBench.Psychophysics
{
    /// <summary>
    /// Represents a probability distribution function.
    /// </summary>
    public class Distribution
    {
        /// <summary>
        /// Flattened alpha-by-beta grid where cell [n, m] lives at n * M + m; for example, with 3
        /// alphas and 4 betas, [2, 1] is index 9.
        /// </summary>
        private readonly double[] pdf;

        private readonly double[] alpha;

        private readonly double[] beta;

        private readonly double[] size;

        /// <summary>
        /// Row stride, equal to the number of beta values.
        /// </summary>
        private readonly int M;

        /// <summary>
        /// Shared by reference with every Distribution built from this one, including the
        /// posteriors.
        /// </summary>
        private readonly PsychometricFunction function;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="alpha">An array of alpha (threshold) values</param>
        /// <param name="beta">An array of beta (slope) values</param>
        /// <param name="function">The psychometric function implementation</param>
        public Distribution(double[] alpha, double[] beta, PsychometricFunction function)
        {
            this.M = beta.Length;

            // Starts uniform, so each cell gets the same weight, for example 1/12 for a 3 by 4
            // grid; an empty range gives a zero-length grid and an infinite value.
            var value = 1.0d / (alpha.Length * beta.Length);
            this.pdf = new double[alpha.Length * beta.Length];
            for (int i = 0; i < this.pdf.Length; i++)
                this.pdf[i] = value;

            // The arrays are kept by reference, so this object and its posteriors share them.
            this.alpha = alpha;
            this.beta  = beta;
            this.function = function;
            // Dimensions are reported as doubles, the alpha count first and then the beta count.
            this.size = new double[] { this.Alpha.Length, this.Beta.Length };
        }

        public double[] Alpha
        {
            get { return this.alpha; }
        }


        public double[] Beta
        {
            get { return this.beta; }
        }

        public PsychometricFunction Function
        {
            get { return this.function; }
        }

        /// <summary>
        /// Gets or sets the value stored at the given index.
        /// </summary>
        /// <param name="n">The first dimension index</param>
        /// <param name="m">The second dimension index</param>
        /// <returns>The value stored at the given location</returns>
        public double this[int n, int m]
        {
            get { return this.pdf[n * this.M + m]; }
            // Private setter, so only PosteriorProbability fills the cells of new instances.
            private set { this.pdf[n * this.M + m] = value; }
        }

        /// <summary>
        /// Evaluates the function at one grid point, taking beta values as base-10 exponents, so
        /// Beta[m] = 0.5 becomes a slope of about 3.16. The function is left set to that point.
        /// </summary>
        public double CDF(int n, int m, double x)
        {
            this.function.Alpha = this.Alpha[n];
            this.function.Beta = Math.Pow(10.0d, this.Beta[m]);
            return this.function.CDF(x);
        }

        /// <summary>
        /// Marginal probability of a positive response at x: the sum over all cells of CDF(x) times
        /// the cell's weight, that is, the predicted success rate under the current belief.
        /// </summary>
        public double SuccessProbability(double x)
        {
            double prob = 0;
            for (int n = 0; n < this.Alpha.Length; n++)
            {
                int k = n * this.M;
                for (int m = 0; m < this.Beta.Length; m++)
                {
                    this.function.Alpha = this.Alpha[n];
                    this.function.Beta = Math.Pow(10.0d, this.Beta[m]);
                    var cdf = this.function.CDF(x);
                    var p = this.pdf[k + m];
                    prob += cdf * p;
                }
            }
            return prob;
        }

        /// <summary>
        /// Gives the same result as the direct overload, but reads CDF values from the table block
        /// for intensity index x. The table must have been built over this grid's alpha and beta
        /// values in the same order.
        /// </summary>
        public double SuccessProbability(int x, Lookup lut)
        {
            double prob = 0;
            // Block x starts at x * BlockSize, where BlockSize is the alpha count times the beta
            // count.
            var offset = x * lut.BlockSize;
            for (int n = 0; n < this.Alpha.Length; n++)
            {
                var k = n * this.M + offset;
                for (int m = 0; m < this.Beta.Length; m++)
                {
                    var p = this.pdf[n * this.M + m];
                    prob += lut.Table[k + m] * p;
                }
            }
            return prob;
        }

        /// <summary>
        /// Bayes update for one trial at x: the true entry weights each cell by CDF(x) and the
        /// false entry by 1 - CDF(x), then each is divided by its own sum so it totals 1.
        /// </summary>
        public Dictionary<bool, Distribution> PosteriorProbability(double x)
        {
            var ret = new Dictionary<bool, Distribution>();

            // The new instances reuse the grid arrays and the function object; their uniform start
            // values are all overwritten below.
            var trueProb = new Distribution(this.alpha, this.beta, this.function);
            var falseProb = new Distribution(this.alpha, this.beta, this.function);
            double denomTrue = 0;
            double denomFalse = 0;
            ret.Add(false, falseProb);
            ret.Add(true, trueProb);

            for (int n = 0; n < this.alpha.Length; n++)
            {
                for (int m = 0; m < this.beta.Length; m++)
                {
                    this.function.Alpha = this.Alpha[n];
                    this.function.Beta = Math.Pow(10.0d, this.Beta[m]);
                    var cdf = this.function.CDF(x);
                    var p = this.pdf[n * this.M + m];
                    var valueTrue = cdf * p;
                    var valueFalse = (1.0d - cdf) * p;

                    trueProb[n, m] = valueTrue;
                    falseProb[n, m] = valueFalse;
                    denomTrue += valueTrue;
                    denomFalse += valueFalse;
                }
            }

            // Normalising needs the full sums, hence the second pass. If a sum is 0, for instance
            // when every CDF equals 1, that posterior's cells become NaN.
            for (int n = 0; n < this.alpha.Length; n++)
            {
                for (int m = 0; m < this.beta.Length; m++)
                {
                    falseProb[n, m] = falseProb[n, m] / denomFalse;
                    trueProb[n, m] = trueProb[n, m] / denomTrue;
                }
            }
            return ret;
        }

        /// <summary>
        /// Table-based variant called by PsiMethod inside Parallel.For. It reads only the table and
        /// never sets the function's parameters, so calls for different x can run at once.
        /// </summary>
        public Dictionary<bool, Distribution> PosteriorProbability(int x, Lookup lut)
        {
            var ret = new Dictionary<bool, Distribution>();

            var trueProb = new Distribution(this.alpha, this.beta, this.function);
            var falseProb = new Distribution(this.alpha, this.beta, this.function);
            var xOffset = x * lut.BlockSize;
            double denomTrue = 0;
            double denomFalse = 0;
            ret.Add(false, falseProb);
            ret.Add(true, trueProb);

            double cdf, p, valueTrue, valueFalse;
            for (int n = 0; n < this.alpha.Length; n++)
            {
                // Uses the table's own stride lut.M, which equals this.M when the table was built
                // over the same beta values.
                int k = n * lut.M + xOffset;
                for (int m = 0; m < this.beta.Length; m++)
                {
                    cdf = lut.Table[k + m];
                    p = this.pdf[n * this.M + m];
                    valueTrue = cdf * p;
                    valueFalse = (1.0d - cdf) * p;

                    trueProb[n, m] = valueTrue;
                    falseProb[n, m] = valueFalse;
                    denomTrue += valueTrue;
                    denomFalse += valueFalse;
                }
            }

            for (int n = 0; n < this.alpha.Length; n++)
            {
                for (int m = 0; m < this.beta.Length; m++)
                {
                    falseProb[n, m] = falseProb[n, m] / denomFalse;
                    trueProb[n, m] = trueProb[n, m] / denomTrue;
                }
            }
            return ret;
        }

        /// <summary>
        /// Calculates the entropy of this distribution.
        /// </summary>
        /// <returns>The entropy</returns>
        public double Entropy()
        {
            // Shannon entropy in natural-log units, with zero cells skipped so that 0 * log 0
            // counts as 0. A uniform 12-cell grid gives ln 12, about 2.48, and a single certain
            // cell gives 0.
            double sum = 0;
            for (int i = 0; i < this.pdf.Length; i++)
            {
                if (this.pdf[i] != 0.0d)
                    sum += this.pdf[i] * Math.Log(this.pdf[i]);
            }
            return -sum;
        }

        /// <summary>
        /// Returns the sizes of all dimensions.
        /// </summary>
        public double[] Size
        {
            get { return this.size; }
        }

    }
}
