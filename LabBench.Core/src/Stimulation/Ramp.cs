/*
 * Defines a linear ramp that rises from 0 to Is over Ts, starting after Tdelay, with each
 * parameter given as a script string from XML. Evaluate(x) computes the three values. GetValue and
 * GetSlope read those values, so they are only meaningful after Evaluate. Outside [Tdelay,
 * Tdelay+Ts) both value and slope are 0, so the ramp drops straight back to 0 at its end.
 */
using System;
using System.Xml.Serialization;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using C = LabBench.Core.Scripting.CalculatedParameter<double>;

namespace LabBench.Core.Stimulation
{
    public class Ramp : Stimulus, IRamp
    {
        #region Constructors

        public Ramp()
        {
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// Intensity reached at the end of the ramp. Only the computed Value is used in the
        /// calculations.
        /// </summary>
        readonly C _Is = new C();

        [XmlAttribute("Is")]
        public string Intensity
        {
            get { return this._Is.Script; }
            set { this._Is.Script = value; }
        }

        readonly C Ts = new C();

        [XmlAttribute("Ts")]
        public string Duration
        {
            get { return this.Ts.Script; }
            set { this.Ts.Script = value; }
        }

        readonly C Tdelay = new C();

        [XmlAttribute("Tdelay")]
        public string Delay
        {
            get { return this.Tdelay.Script; }
            set { this.Tdelay.Script = value; }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks only that the scripts are non-empty. A zero or negative Ts is not caught here.
        /// </summary>
        protected override void DoValidation(ValidationResultCollection validator)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");

            if (String.IsNullOrEmpty(this.Intensity))
                validator.Error(ErrorGroup.Ramp, RampErrors.NoIntensity, "Is is not specified");

            if (String.IsNullOrEmpty(this.Duration))
                validator.Error(ErrorGroup.Ramp, RampErrors.NoDuration, "Ts is not specified");

            if (String.IsNullOrEmpty(this.Delay))
                validator.Error(ErrorGroup.Ramp, RampErrors.NoDelay, "Tdelay is not specified");
        }

        #endregion

        [XmlIgnore]
        public override double Tmin
        {
            get { return Tdelay.Value; }
        }

        [XmlIgnore]
        public override double Tmax
        {
            // End of the ramp, which GetValue treats as exclusive.
            get { return Tdelay.Value + Ts.Value; }
        }

        [XmlIgnore]
        public double Is
        {
            get { return _Is.Value; }
        }

        #region Calulations


        /// <summary>
        /// Must run before the ramp is sampled, because Tmin, Tmax and GetValue all use the values
        /// it computes.
        /// </summary>
        public override void Evaluate(double x)
        {
            this._Is.Execute("Is", x);
            this.Ts.Execute("Ts", x);
            this.Tdelay.Execute("Tdelay", x);
        }

        /// <summary>
        /// Scales Is by the fraction of Ts that has elapsed. With Is 10, Ts 4 and Tdelay 2: t = 3
        /// gives Dt 1 and value 2.5, t = 5.9 gives 9.75, and t = 6 gives 0. When Ts is 0 the
        /// interval is empty, so the division is never reached.
        /// </summary>
        public override double GetValue(double time)
        {
            var value = 0.0;

            if (time >= Tdelay.Value && time < Tdelay.Value + Ts.Value)
            {
                var Dt = time - Tdelay.Value;
                value = _Is.Value * (Dt / Ts.Value);
            }
            return value;
        }

        /// <summary>
        /// Constant over the ramp: with Is 10 and Ts 4 the slope is 2.5. It is 0 outside the
        /// interval, matching GetValue.
        /// </summary>
        public override double GetSlope(double time)
        {
            var slope = 0.0;

            if (time >= Tdelay.Value && time < Tdelay.Value + Ts.Value)
            {
                slope = this._Is.Value / Ts.Value;
            }

            return slope;
        }
        #endregion

        #region Implementations of ICalculatedStimulus visitable

        public override void Visit(IStimulusVisitor visitor)
        {
            if (visitor != null)
            {
                visitor.Accept(this);
            }
        }
        #endregion
    }
}
