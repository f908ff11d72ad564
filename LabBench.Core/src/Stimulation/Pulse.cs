/*
 * Defines a rectangular stimulus of intensity Is that lasts Ts after a delay Tdelay, with each
 * parameter given as a script string from XML. Evaluate(x) runs the three scripts to get numeric
 * values. Tmin, Tmax, Is and GetValue all read those computed values, so Evaluate must come first.
 */
using System;
using System.Xml.Serialization;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using C = LabBench.Core.Scripting.CalculatedParameter<double>;

namespace LabBench.Core.Stimulation
{
    public class Pulse : Stimulus, IPulse
    {
        #region Constructors

        public Pulse()
        {
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the intensity script and its last computed value. Is and GetValue read the value.
        /// </summary>
        readonly C _Is = new C();

        [XmlAttribute("Is")]
        public string Intensity { get { return _Is.Script; } set { _Is.Script = value; } }

        readonly C Ts = new C();

        [XmlAttribute("Ts")]
        public string Duration { get { return Ts.Script; } set { Ts.Script = value; } }

        readonly C Tdelay = new C();

        [XmlAttribute("Tdelay")]
        public string Delay { get { return Tdelay.Script; } set { Tdelay.Script = value; } }


        [XmlIgnore]
        public override double Tmin
        {
            // Computed value from the last Evaluate, not the script text.
            get { return Tdelay.Value; }
        }

        [XmlIgnore]
        public override double Tmax
        {
            get { return Tdelay.Value + Ts.Value; }
        }

        [XmlIgnore]
        public double Is
        {
            get { return _Is.Value; }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Only checks that each script is present, without evaluating it.
        /// </summary>
        protected override void DoValidation(ValidationResultCollection validator)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");

            if (String.IsNullOrEmpty(this.Intensity))
                validator.Error(ErrorGroup.Pulse, PulseErros.NoIntensity, "Is is not specified");

            if (String.IsNullOrEmpty(this.Duration))
                validator.Error(ErrorGroup.Pulse, PulseErros.NoDuration, "Ts is not specified");

            if (String.IsNullOrEmpty(this.Delay))
                validator.Error(ErrorGroup.Pulse, PulseErros.NoDelay, "Tdelay is not specified");
        }

        #endregion

        #region Calulations


        /// <summary>
        /// Each parameter script receives the same x, which for a stimulus file is its Is.
        /// </summary>
        public override void Evaluate(double x)
        {
            this._Is.Execute("Is", x);
            this.Ts.Execute("Ts", x);
            this.Tdelay.Execute("Tdelay", x);
        }

        /// <summary>
        /// Half-open interval. With Tdelay 10, Ts 5 and Is 2 it returns 2 for 10 ≤ t &lt; 15 and 0
        /// at t = 15 or before t = 10.
        /// </summary>
        public override double GetValue(double time)
        {
            double value = 0;

            if (time >= Tdelay.Value && time < Tdelay.Value + Ts.Value)
            {
                value = this._Is.Value;
            }

            return value;
        }

        /// <summary>
        /// The edges are steps, so the slope is reported as 0 everywhere, including at the edges.
        /// </summary>
        public override double GetSlope(double time)
        {
            return 0;
        }
        #endregion

        #region Implementations of ICalculatedStimulus
        /// <summary>
        /// A null visitor is silently ignored.
        /// </summary>
        public override void Visit(IStimulusVisitor visitor)
        {
            if (visitor == null)
                return;

            visitor.Accept(this);
        }

        #endregion
    }
}
