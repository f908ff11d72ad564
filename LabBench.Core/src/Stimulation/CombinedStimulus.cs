/*
 * Builds one stimulus from child stimuli of any kind, nested through XML elements, and produces
 * their sum at every time point. Its time span runs from the earliest child Tmin to the latest
 * child Tmax. Evaluate and validation are passed down to each child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;

namespace LabBench.Core.Stimulation
{
    public class CombinedStimulus : Stimulus, ICombinedStimulus
    {
        public CombinedStimulus()
        {
            
        }

        [XmlElement("pulse", typeof(Pulse))]
        [XmlElement("ramp", typeof(Ramp))]
        [XmlElement("sine", typeof(Sine))]
        [XmlElement("arbitrary", typeof(Arbitrary))]
        [XmlElement("combined", typeof(CombinedStimulus))]
        [XmlElement("repeated", typeof(RepeatedStimulus))]
        public List<Stimulus> StimulusList { get;  } = new List<Stimulus>();

        /// <summary>
        /// A snapshot taken on first access to Stimulus. Children added to StimulusList afterwards
        /// are not seen by Tmin, Tmax, GetValue or GetSlope.
        /// </summary>
        List<IStimulus> _stimulus;
        [XmlIgnore]
        public List<IStimulus> Stimulus
        {
            get {
                if (_stimulus == null) {
                    _stimulus = StimulusList.ToList<IStimulus>();
                }
                return _stimulus;
            }
        }

        [XmlIgnore]
        public override double Tmin
        {
            // Enumerable.Min throws InvalidOperationException when there are no children, and Max
            // does the same.
            get { return this.Stimulus.Min(s => s.Tmin); }
        }

        [XmlIgnore]
        public override double Tmax
        {
            get { return this.Stimulus.Max (s => s.Tmax); }
        }

        

        protected override void DoValidation(ValidationResultCollection validator)
        {
            foreach (Stimulus s in StimulusList)
            {
                s.Validate(validator);
            }
        }

        #region ICalculatedStimulus implementation

        public override void Evaluate(double Is)
        {
            // Every child receives the same x. This must run before GetValue, because children
            // read values that Evaluate computes.
            StimulusList.ForEach(s => s.Evaluate(Is));
        }


        public override double GetValue(double time)
        {
            // Overlapping children add: a pulse of 2 and a ramp at 1.5 at the same time give 3.5.
            return Stimulus.Sum(s => s.GetValue(time));
        }

        public override double GetSlope(double time)
        {
            return Stimulus.Sum(s => s.GetSlope(time));
        }


   
        #endregion

        #region Implementation of IStimulusVisitable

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
