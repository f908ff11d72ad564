/*
 * Runs an up-down staircase. Each Iterate call records the response at the current intensity, then
 * passes it to the handler for the current direction state. In UP, Up positive responses in a row
 * cause a reversal and a decrease, and any negative response raises the intensity. In DOWN, Down
 * negative responses in a row cause a reversal and an increase, and any positive response lowers
 * it. Each reversal stores the intensity and a weight inversely proportional to the current step,
 * and the step may then shrink. Setup must run first, because it creates the lists and resets the
 * state.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using LabBench.Psychophysics.Function;


namespace LabBench.Psychophysics.Estimation.UpDown
{
	/// <summary>
	/// This class represents the state of a typical up-down method
	/// estimation procedure that can be used in psychophysical
	/// experiments. 
	/// </summary>
	[XmlRoot("up-down-method")]
	public class UpDownMethod : EstimationMethod
	{
		/// <summary>
		/// Set when an increase was clipped at MaxIntensity and cleared by any decrease.
		/// </summary>
		private bool saturated;
		private UpDownState state;
		/// <summary>
		/// Counts consecutive responses of the kind that ends the current direction; it is reset on
		/// a reversal or on an opposing response.
		/// </summary>
		private int testCount = 0;
		/// <summary>
		/// Current multiplier on both step sizes; it starts at 1 and can only shrink, through
		/// UpdateStepSize.
		/// </summary>
		private double stepSizeReduction;
		private List<double> reversals;
		private List<double> weights;
		private List<ResponsePoint> responses;

		[XmlElement(typeof(Gumbel),            ElementName = "gumbel")]
		[XmlElement(typeof(HyperbolicSecant),  ElementName = "hyperbolic-secant")]
		[XmlElement(typeof(Logistic),          ElementName = "logistics")]
		[XmlElement(typeof(LogQuick),          ElementName = "log-quick")]
		[XmlElement(typeof(Normal),            ElementName = "normal")]
		[XmlElement(typeof(Quick),             ElementName = "quick")]
		[XmlElement(typeof(Weibull),           ElementName = "weibull")]
		public PsychometricFunction Function { get; set; }

		public override PsychometricFunction Estimate
		{
			get
			{
				PsychometricFunction estimate;

				// Without a configured function, a Gumbel with neutral parameters carries the
				// threshold.
				if (this.Function == null)
					estimate = new LabBench.Psychophysics.Function.Gumbel()
					{
						Alpha  = 0,
						Beta   = 1,
						Gamma  = 0,
						Lambda = 0
					};
				else
					estimate = this.Function.Clone();

				estimate.Alpha = this.Threshold;
				return estimate;
			}
		}

		public double Threshold
		{
			get
			{
				double retValue = 0.0d;
				if (!this.Failed)
				{
					double sum = 0;
					if (this.reversals != null)
					{
						// At least SkipRule + 2 reversals are needed, otherwise the threshold is
						// 0. For example, reversals 0.4, 0.6 and 0.5 with weights 1, 1 and 2 and
						// SkipRule 1 give (0.6 + 1.0) / 3, about 0.53.
						if (reversals.Count > SkipRule + 1)
						{
							for (int i = SkipRule; i < reversals.Count; i++)
							{
								retValue += this.reversals[i] * this.weights[i];
								sum += this.weights[i];
							}
							retValue /= sum;
						}
					}
				}
				// A failed run reports NaN.
				return this.Failed ? double.NaN : retValue;
			}
		}

		public override Distribution PDF
		{
			get
			{
				// Represents the estimate as a one-cell distribution whose single cell holds
				// probability 1.
				var function = this.Estimate;
				var alpha = new double[] { function.Alpha };
				var beta = new double[] { function.Beta };
				return new Distribution(alpha, beta, function);
			}
		}

		public override double Iterate(bool response)
		{
			// The response is recorded before the state handler runs, so each point holds the
			// intensity at which the response was given.
			AddResponse(response);
			switch (this.state)
			{
				case UpDownState.UP:
					ProcessUp(response);
					break;
				case UpDownState.DOWN:
					ProcessDown(response);
					break;
			}
			this.Completed = IsCompleted();
			return this.Intensity;
		}

		void ProcessUp(bool response)
		{
			if (response)
			{
				testCount++;
				// With Up = 2, two positive responses in a row are needed before the intensity
				// drops.
				if (testCount == this.Up)
				{
					this.state = UpDownState.DOWN;
					this.reversals.Add(this.Intensity);
					// Later reversals, made with smaller steps, get larger weights in Threshold;
					// the weight uses the step before UpdateStepSize shrinks it.
					this.weights.Add(1.0d/(this.StepSizeUp * this.stepSizeReduction));
					UpdateStepSize();
					DecreaseIntensity();
					testCount = 0;
				}
			}
			else
			{
				IncreaseIntensity();
				testCount = 0;
			}
		}

		void ProcessDown(bool response)
		{
			if (!response)
			{
				testCount++;
				if (testCount == this.Down)
				{
					this.state = UpDownState.UP;
					this.reversals.Add(this.Intensity);
					this.weights.Add(1.0d/(this.StepSizeDown * this.stepSizeReduction));
					UpdateStepSize();
					IncreaseIntensity();
					testCount = 0;
				}
			}
			else
			{
				DecreaseIntensity();
				testCount = 0;
			}
		}

		double CalculateDecreasedIntensity()
		{
			var retValue = this.Intensity;
			switch(this.StepSizeType)
			{
				case StepType.ABSOLUTE:
					retValue -= this.StepSizeDown * this.stepSizeReduction;
					break;
				case StepType.RELATIVE:
					// Relative steps scale with the intensity, so 0.5 with StepSizeDown 0.06 and
					// multiplier 1 becomes 0.47. At intensity 0 a relative step does not move the
					// intensity.
					retValue -= this.Intensity * this.StepSizeDown * this.stepSizeReduction;
					break;
			}
			return retValue;
		}

		double CalculateIncreasedIntensity()
		{
			var retValue = this.Intensity;
			switch (this.StepSizeType)
			{
				case StepType.ABSOLUTE:
					retValue += this.StepSizeUp * this.stepSizeReduction;
					break;
				case StepType.RELATIVE:
					retValue += this.Intensity * this.StepSizeUp * this.stepSizeReduction;
					break;
			}
			return retValue;
		}

		void DecreaseIntensity()
		{
			var newIntensity = CalculateDecreasedIntensity();
			this.saturated = false;
			// Going below MinIntensity either throws at once, when TerminateOnLimit is set, or
			// clamps to the minimum.
			if (newIntensity < this.MinIntensity)
			{
				if (this.TerminateOnLimit)
					throw new InvalidOperationException("Minimal intensity reached");
				this.Intensity = this.MinIntensity;
			}
			else
			{
				this.Intensity = newIntensity;
			}
		}

		void IncreaseIntensity()
		{
			var newIntensity = CalculateIncreasedIntensity();
			if (newIntensity > this.MaxIntensity)
			{
				// The first overshoot clamps to MaxIntensity and marks saturation. Only a second
				// overshoot with no decrease in between sets Failed and throws.
				if (this.TerminateOnLimit && this.saturated)
				{
					this.Failed = true;
					throw new InvalidOperationException("Maximal intensity reached");
				}
				this.Intensity = this.MaxIntensity;
				this.saturated = true;
			}
			else
			{
				this.Intensity = newIntensity;
			}
		}

		void UpdateStepSize()
		{
			// Multiplies the current multiplier by 1 - StepSizeReduction, but keeps the old value
			// if the result would fall below MaxStepSizeReduction. With 0.5 and 0.25 it goes 1,
			// 0.5, 0.25 and then stays at 0.25; the defaults 0 and 1 keep it at 1.
			var reduced = (1.0d - this.StepSizeReduction) * this.stepSizeReduction;
			this.stepSizeReduction = (reduced >= this.MaxStepSizeReduction) ? reduced : this.stepSizeReduction;
		}

		void AddResponse(bool response)
		{
			responses.Add(new ResponsePoint() { Response = response, Intensity = this.Intensity});
		}

		bool IsCompleted()
		{
			bool retValue = false;
			// TRIALS counts recorded responses and REVERSALS counts reversals; both are compared
			// with StopRule using >=.
			switch (this.StopCriterion)
			{
				case StopCriterionType.TRIALS:
					if (this.responses.Count >= this.StopRule)
						retValue = true;
					break;
				case StopCriterionType.REVERSALS:
					if (this.reversals.Count >= this.StopRule)
						retValue = true;
					break;
			}
			return retValue;
		}

		public override double Setup()
		{
			this.state = UpDownState.UP;
			this.reversals = new List<double>();
			this.weights = new List<double>();
			this.responses = new List<ResponsePoint>();
			this.testCount = 0;
			this.stepSizeReduction = 1.0d;
			this.saturated = false;
			this.Failed = false;
			return this.Intensity = this.StartIntensity;
		}

		/// <summary>
		/// The prior is ignored; this method keeps no distribution.
		/// </summary>
		public override double Setup(Distribution pdf)
		{
			return this.Setup();
		}
			
		[XmlAttribute("up-rule")]
		public int Up { get; set; } = 1;

		[XmlAttribute("down-rule")]
		public int Down { get; set; } = 1;

		[XmlAttribute("step-size-up")]
		public double StepSizeUp { get; set; } = 0.06;

		[XmlAttribute("step-size-down")]
		public double StepSizeDown { get; set; } = 0.06;

		[XmlAttribute("step-size-reduction")]
		public double StepSizeReduction { get; set; } = 0.0d;

		[XmlAttribute("max-step-size-reduction")]
		public double MaxStepSizeReduction { get; set; } = 1.0d;

		[XmlAttribute("step-size-type")]
		public StepType StepSizeType { get; set; } = StepType.RELATIVE;

		[XmlAttribute("stop-criterion")]
		public StopCriterionType StopCriterion { get; set; } = StopCriterionType.REVERSALS;

		[XmlAttribute("stop-rule")]
		public int StopRule { get; set; } = 5;

		[XmlAttribute("skip-rule")]
		public int SkipRule { get; set; } = 0;

		[XmlAttribute("start-intensity")]
		public double StartIntensity { get; set; } = 0.05;

		[XmlAttribute("max-intensity")]
		public double MaxIntensity { get; set; } = 1.0d;

		[XmlAttribute("min-intensity")]
		public double MinIntensity { get; set; } = 0.0d;

		[XmlAttribute("terminate-on-limit-reached")]
		public bool TerminateOnLimit { get; set; } = true;

		public enum StepType
		{
			[XmlEnum("absolute")]
			ABSOLUTE,

			[XmlEnum("relative")]
			RELATIVE
		}

		public enum StopCriterionType
		{
			[XmlEnum("trials")]
			TRIALS,

			[XmlEnum("reversals")]
			REVERSALS
		}

		enum UpDownState
		{
			UP,
			DOWN
		}

		public class ResponsePoint
		{
			[XmlAttribute("response")]
			public bool Response { get; set; }

			[XmlAttribute("intensity")]
			public double Intensity { get; set; }
		}
	}
}
