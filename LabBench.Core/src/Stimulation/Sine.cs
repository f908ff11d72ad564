/*
 * Builds a sine stimulus whose intensity, duration, delay and frequency are scripts stored as XML
 * attributes. Evaluate(x) runs all four scripts. Tmin, Tmax, Is and Frequency then read those
 * parameters' values. GetValue and GetSlope are zero outside the window from Tdelay to Tdelay plus
 * Ts.
 */
using System;
using System.Xml.Serialization;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using C = LabBench.Core.Scripting.CalculatedParameter<double>;

namespace LabBench.Core.Stimulation
{
	public class Sine : Stimulus, ISine
	{
		#region Properties

		readonly C _Is = new C();

		[XmlAttribute("Is")]
		public string Intensity { get { return _Is.Script; } set { _Is.Script = value; } }

		readonly C _Ts = new C();

		[XmlAttribute("Ts")]
		public string Duration { get { return _Ts.Script; } set { _Ts.Script = value; } }

		readonly C _Tdelay = new C();

		[XmlAttribute("Tdelay")]
		public string Delay { get { return _Tdelay.Script; } set { _Tdelay.Script = value; } }
		readonly C _Frequency = new C();

		[XmlAttribute("Frequency")]
		public string FrequencyValue { get { return _Frequency.Script; } set { _Frequency.Script = value; } }

		[XmlIgnore]
		public override double Tmin
		{
			get { return _Tdelay.Value; }
		}

		[XmlIgnore]
		public override double Tmax
		{
			get { return _Tdelay.Value + _Ts.Value; }
		}

		[XmlIgnore]
		public double Is
		{
			get { return _Is.Value; }
		}

		[XmlIgnore]
		public double Frequency
		{
			get { return _Frequency.Value; }
		}
		#endregion

		#region Calulations


		/// <summary>
		/// Runs each of the four scripts with x, passing its attribute name.
		/// </summary>
		public override void Evaluate(double x)
		{
			this._Is.Execute("Is", x);
			this._Ts.Execute("Ts", x);
			this._Tdelay.Execute("Tdelay", x);
			this._Frequency.Execute("Frequency", x);
		}

		private bool ValidTime(double time)
		{
			return time >= Tmin && time <= Tmax;
		}

		private double GetTime(double time)
		{
			// Time since Tdelay, divided by 1000; for Tdelay 100 and time 225 this gives 0.125.
			return (time - Tmin) / 1000d;
		}

		public override double GetValue(double time)
		{
			// Both ends of the window are included. Continuing the example, Frequency 2 gives a
			// phase of 2·2·π·0.125 = π/2, so the value equals Is.
			return ValidTime(time) ? this.Is * Math.Sin(2 * Frequency * Math.PI * GetTime(time)) : 0d;
		}

		public override double GetSlope(double time)
		{
			// This is the derivative of GetValue with respect to the time argument, so GetTime's
			// factor of 1/1000 also appears in front of the cosine.
			return ValidTime(time) ? this.Is * 2 * Frequency * Math.PI / 1000d * Math.Cos(2 * Frequency * Math.PI * GetTime(time)) : 0d;
		}
		#endregion

		protected override void DoValidation(ValidationResultCollection validator)
		{
			if (validator == null)
				throw new ArgumentNullException("validator");

			// Each empty script adds its own error, so every missing attribute is reported in one
			// pass.
			if (String.IsNullOrEmpty(this.Intensity))
				validator.Error(ErrorGroup.Sine, SineError.NoIntensity, "Is is not specified");

			if (String.IsNullOrEmpty(this.Duration))
				validator.Error(ErrorGroup.Sine, SineError.NoDuration, "Ts is not specified");

			if (String.IsNullOrEmpty(this.Delay))
				validator.Error(ErrorGroup.Sine, SineError.NoDelay, "Tdelay is not specified");

			if (String.IsNullOrEmpty(this.FrequencyValue))
				validator.Error(ErrorGroup.Sine, SineError.NoFrequency, "Frequency is not specified");
		}

		#region Implementations of ICalculatedStimulus visitable

		public override void Visit(IStimulusVisitor visitor)
		{
			// A null visitor is ignored rather than thrown on.
			if (visitor == null)
				return;

			visitor.Accept(this);
		}
		#endregion

	}
}
