/*
 * Repeats one child stimulus N times with period Tperiod, starting after Tdelay. Each of these is
 * a script from XML, and N is computed as an int. Evaluate computes the three parameters and then
 * evaluates the child with the same x. GetValue and GetSlope map the absolute time into a time
 * inside the current period and ask the child for that local time. Active must be set before
 * Evaluate, and Evaluate must run before sampling.
 */
using System;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using C = LabBench.Core.Scripting.CalculatedParameter<double>;
using CI = LabBench.Core.Scripting.CalculatedParameter<int>;

namespace LabBench.Core.Stimulation
{
	public class RepeatedStimulus : Stimulus, IRepeatedStimulus
	{
		#region Constructors

		public RepeatedStimulus()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// The single repeated child, deserialized from whichever one of the listed element names
		/// appears.
		/// </summary>
		[XmlElement("pulse", typeof(Pulse))]
		[XmlElement("ramp", typeof(Ramp))]
		[XmlElement("sine", typeof(Sine))]
		[XmlElement("arbitrary", typeof(Arbitrary))]
		[XmlElement("combined", typeof(CombinedStimulus))]
        [XmlElement("repeated", typeof(RepeatedStimulus))]
		public Stimulus Active { get; set; }

		public IStimulus Stimulus
		{
			get { return Active; }
		}

		readonly C _Tdelay = new C();

		[XmlAttribute("Tdelay")]
		public string Delay { get { return _Tdelay.Script; } set { _Tdelay.Script = value; } }

		readonly C _Tperiod = new C();

		[XmlAttribute("Tperiod")]
		public string Tperiod { get { return _Tperiod.Script; } set { _Tperiod.Script = value; } }

		readonly CI _repetitions = new CI();

		[XmlAttribute("N")]
		public string Repetitions { get { return _repetitions.Script; } set { _repetitions.Script = value; } }

		[XmlIgnore]
		public override double Tmin
		{
			get { return _Tdelay.Value; }
		}

		[XmlIgnore]
		public override double Tmax
		{
			// Span of N whole periods. With Tdelay 100, Tperiod 50 and N 3 it is 250.
			get { return _Tdelay.Value + _Tperiod.Value * _repetitions.Value; }
		}

		#endregion
		#region Calulations


		public override void Evaluate(double x)
		{
			this._Tdelay.Execute("Tdelay", x);
			this._Tperiod.Execute("Tperiod", x);
			this._repetitions.Execute("N", x);
			// Throws if Active is null. DoValidation reports that case, but Evaluate does not
			// check for it.
			this.Active.Evaluate(x);
		}


		bool IsActive(double time)
		{
			return time >= Tmin && time < Tmax;
		}

		/// <summary>
		/// Wraps time into [0, Tperiod). With Tdelay 100, Tperiod 50 and time 180: time_prime is
		/// 80, Q is 1 and the local time is 30. The child's own Tdelay therefore offsets it within
		/// each period, and any part of the child past Tperiod is never sampled.
		/// </summary>
		double GetLocalTime(double time)
		{
			var time_prime = time - Tmin;
			var Q = Math.Floor(time_prime / this._Tperiod.Value);
			return time_prime - Q * this._Tperiod.Value;
		}

		public override double GetSlope(double time)
		{
			var slope = 0.0;

			if (IsActive(time))
			{
				slope = this.Stimulus.GetSlope(GetLocalTime(time));
			}

			return slope;
		}


		public override double GetValue(double time)
		{
			var value = 0.0;

			if (IsActive(time))
			{
				value = this.Stimulus.GetValue(GetLocalTime(time));
			}

			return value;
		}

		#endregion

		#region Implementation of ICalculatedStimulus

		public override void Visit(IStimulusVisitor visitor)
		{
			if (visitor == null)
				return;

			visitor.Accept(this);
		}

		#endregion
		/// <summary>
		/// Reports each missing parameter separately, then validates the child only when one
		/// exists.
		/// </summary>
		protected override void DoValidation(ValidationResultCollection validator)
		{
			if (validator == null)
				throw new ArgumentNullException("validator");

			if (this.Stimulus == null)
				validator.Error(ErrorGroup.Repeated, RepeatedErrors.NoStimulus, "Stimulus is not specified");

			if (String.IsNullOrEmpty(this.Tperiod))
				validator.Error(ErrorGroup.Repeated, RepeatedErrors.NoPeriod, "Tperiod is not specified");

			if (String.IsNullOrEmpty(this.Repetitions))
				validator.Error(ErrorGroup.Repeated, RepeatedErrors.NoRepetitions, "N is not specified");

			if (String.IsNullOrEmpty(this.Delay))
				validator.Error(ErrorGroup.Repeated, RepeatedErrors.NoDelay, "Tdelay is not specified");

			if (this.Stimulus != null)
				this.Active.Validate(validator);
		}


	}
}
