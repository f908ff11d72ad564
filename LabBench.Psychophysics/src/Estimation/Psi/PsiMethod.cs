/*
 * Runs the Psi adaptive procedure over fixed grids of thresholds, log10 slopes and candidate
 * intensities. Setup builds or accepts the prior, fills a lookup table of CDF values for every
 * intensity and grid cell, and precomputes the positive and negative posteriors for every
 * intensity. It then picks the intensity with the lowest expected posterior entropy among those
 * the limiter admits. Each Iterate call swaps in the precomputed posterior that matches the
 * response at the last intensity, then repeats the posterior and entropy steps. Setup must run
 * before Iterate, because pdf, lut and posterior are created there.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Collections.Generic;

using LabBench.Psychophysics.Function;

namespace LabBench.Psychophysics.Estimation.Psi
{
	[XmlRoot("psi-method")]
	public class PsiMethod : EstimationMethod
	{
        /// <summary>
        /// One pair of posteriors per intensity index, keyed by response.
        /// </summary>
        private Dictionary<bool, Distribution>[] posterior;
        private Distribution pdf;
        private Lookup lut;
		/// <summary>
		/// Index into IntensityRange of the intensity being presented.
		/// </summary>
		private int intensityIndex = 0;
		private int iterations = 0;

		[XmlElement(typeof(NullLimiter), ElementName = "null-limiter")]
		[XmlElement(typeof(RangeLimiter), ElementName = "range-limiter")]
		public StimulusLimiter Limiter { get; set; } = new NullLimiter();

        [XmlAttribute("number-of-trials")]
        public int NumberOfTrials { get; set; }

		[XmlElement(typeof(Gumbel),            ElementName = "gumbel")]
		[XmlElement(typeof(HyperbolicSecant),  ElementName = "hyperbolic-secant")]
		[XmlElement(typeof(Logistic),          ElementName = "logistics")]
		[XmlElement(typeof(LogQuick),          ElementName = "log-quick")]
		[XmlElement(typeof(Normal),            ElementName = "normal")]
		[XmlElement(typeof(Quick),             ElementName = "quick")]
		[XmlElement(typeof(Weibull),           ElementName = "weibull")]
		public PsychometricFunction Function { get; set; }

		/// <summary>
		/// Ranges are written in XML as ';'-separated numbers, parsed with the current culture.
		/// </summary>
		[XmlAttribute("alpha-range")]
		public string AlphaRangeValue
		{
			get { return this.AlphaRange.EncodeDouble(); }
			set { this.AlphaRange = value.ParseDouble(); }
		}

		[XmlIgnore]
		public double[] AlphaRange { get; set; }
	
		[XmlAttribute("beta-range")]
		public string BetaRangeValue
		{
			get { return this.BetaRange.EncodeDouble(); }
			set { this.BetaRange = value.ParseDouble(); }
		}

		[XmlIgnore]
		public double[] BetaRange { get; set; }

		[XmlAttribute("intensity-range")]
		public string IntensityRangeValue
		{
			get { return this.IntensityRange.EncodeDouble(); }
			set { this.IntensityRange = value.ParseDouble(); }
		}

		[XmlIgnore]
		public double[] IntensityRange { get; set; }


        [XmlIgnore]
        public override Distribution PDF
        {
            get { return this.pdf; }
        }


		public override double Setup()
		{
			this.pdf = new Distribution(AlphaRange, BetaRange, this.Function);
			CommonSetup();
			return this.Intensity = this.IntensityRange[this.intensityIndex];
		}

		/// <summary>
		/// The given prior's grid must match the lengths of AlphaRange and BetaRange, because the
		/// lookup table is built from those ranges.
		/// </summary>
		public override double Setup(Distribution pdf)
		{
			this.pdf = pdf;
			CommonSetup();
			return this.Intensity = this.IntensityRange[this.intensityIndex];
		}

		/// <summary>
		/// The order of these steps matters. The table must exist before the posteriors are
		/// computed, and the limiter needs the intensities before FindIntensity asks it which ones
		/// are allowed.
		/// </summary>
		private void CommonSetup()
		{
			this.posterior = new Dictionary<bool, Distribution>[this.IntensityRange.Length];
			CreateLookupTable();
			CalculatePosteriorProbability();
			this.Limiter.Intensities = this.IntensityRange;
			this.intensityIndex = FindIntensity(this.Entropy());
			this.iterations = 0;
		}

		private void CreateLookupTable()
		{
			// Works on a clone, so filling the table leaves the prior's function unchanged.
			var function = this.pdf.Function.Clone();
			this.lut = new Lookup(this.IntensityRange.Length, this.AlphaRange.Length, this.BetaRange.Length);
			for (int a = 0; a < this.IntensityRange.Length; a++)
			{
				var offA = a * lut.BlockSize;
				for (int b = 0; b < this.AlphaRange.Length; b++)
				{
					var offB = offA + b * this.lut.M;
					for (int c = 0; c < this.BetaRange.Length; c++)
					{
						function.Alpha = this.AlphaRange[b];
						function.Beta = Math.Pow(10.0d, this.BetaRange[c]);
						// The entry for intensity a, alpha b and beta c sits at a * BlockSize + b
						// * M + c, which is the layout Distribution reads.
						this.lut.Table[offB + c] = function.CDF(this.IntensityRange[a]);
					}
				}
			}
		}

		private void CalculatePosteriorProbability()
		{
			Parallel.For(0, this.IntensityRange.Length, n =>
			{
				this.posterior[n] = this.pdf.PosteriorProbability(n, this.lut);
			});
		}

		/// <summary>
		/// Expected entropy after the next trial at each intensity: the positive-posterior entropy
		/// weighted by the success probability, plus the negative-posterior entropy weighted by its
		/// complement. The posteriors must already be computed for the current pdf.
		/// </summary>
		public double[] Entropy()
		{
			var retValue = new double[this.IntensityRange.Length];
			Parallel.For(0, this.IntensityRange.Length, n =>
			{
				var p = this.pdf.SuccessProbability(n, this.lut);
				retValue[n] = this.posterior[n][true].Entropy() * p + this.posterior[n][false].Entropy() * (1.0d - p);
			});
			return retValue;
		}

		private int FindIntensity(double[] entropy)
		{
			var retValue = 0;
			// Because the search starts at the maximum and uses a strict comparison, an entry
			// equal to the maximum is never selected. If no included entry is lower, index 0 is
			// returned even when the limiter excludes it.
			var min = entropy.Max();
			for (int i = 0; i < entropy.Length; i++)
			{
				if (entropy[i] < min && this.Limiter.IsIncluded(this.IntensityRange[i]))
				{
					min = entropy[i];
					retValue = i;
				}
			}
			return retValue;
		}

		public override double Iterate(bool response)
		{
			iterations++;
			// The posterior for this response was already computed at the presented intensity, so
			// no new Bayes update is needed here.
			this.pdf = this.posterior[this.intensityIndex][response];
			CalculatePosteriorProbability();
			this.intensityIndex = FindIntensity(this.Entropy());
			this.Completed = this.iterations >= this.NumberOfTrials;
			this.Intensity = this.IntensityRange[this.intensityIndex];
			// The limiter sees the intensity only after it has been chosen, so any change to its
			// limit affects the next trial only.
			return this.Limiter.Update(this.Intensity);
		}

		/// <summary>
		/// Posterior mean threshold, with each alpha weighted by the summed probability of its
		/// cells.
		/// </summary>
		private double EstimateAlpha()
		{
			double alpha = 0;
			for (int a = 0; a < this.AlphaRange.Length; a++)
			{
				for (int b = 0; b < this.BetaRange.Length; b++)
				{
					alpha += this.pdf[a, b] * this.AlphaRange[a];
				}
			}
			return alpha;
		}

		/// <summary>
		/// Posterior mean of BetaRange values, so the result is on the log10 scale; Estimate takes
		/// 10^Beta, as the table does.
		/// </summary>
		private double EstimateBeta()
		{
			double beta = 0;
			for (int a = 0; a < this.AlphaRange.Length; a++)
			{
				for (int b = 0; b < this.BetaRange.Length; b++)
				{
					beta += this.pdf[a, b] * this.BetaRange[b];
				}
			}
			return beta;
		}

		public override PsychometricFunction Estimate
		{
			get
			{
				var function = this.Function.Clone();
				function.Alpha = EstimateAlpha();
				function.Beta = Math.Pow(10.0d, EstimateBeta());
				return function;
			}
		}		
	}
}
