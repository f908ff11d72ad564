using LabBench.Interface.Setup.Stimulators;
using LabBench.Interface.Validation;
using LabBench.Interface.Setup;
using System.Collections.Generic;
using System.Xml.Serialization;
using LabBench.Interface;

namespace LabBench.Core.Setup.LIO
{
    public class LIOGeneratorSetup : IAnalogGeneratorSetup
    {
        /// <summary>
        /// Return a list of stimulators attached to the generator 
        /// (cannot be serialized)
        /// </summary>
        [XmlIgnore]
        public List<Stimulator> Stimulators
        {
            get
            {
                // The list is rebuilt on every read and holds the stimulator, or is empty when no
                // stimulator is set.
                var v = new List<Stimulator>();
                if (Stimulator != null) v.Add(Stimulator);
                return v;
            }
        }
        /// <summary>
        /// Xml definition of the stimulator attached to the generator.
        /// </summary>
        [XmlElement("ds5", typeof(DS5))]
        public Stimulator Stimulator { get; set; }
        /// <summary>
        /// Validate the generator setup
        /// </summary>
        public bool Validate(ValidationResultCollection validator)
        {
            validator.Enter("LabBenchIO Setup");
            // Stimulators never returns null; it is empty when no stimulator element was given.
            if (Stimulators == null)
            {
                validator.Error(LabBenchErrorGroups.LabBenchIOErrors, LabBenchIOErrors.NoStimulatorsDefined, "No stimulators has been defined for the LIO device");
                validator.Leave();
                return false;
            }
            else if (Stimulators.Count == 0)
            {
                validator.Error(LabBenchErrorGroups.LabBenchIOErrors, LabBenchIOErrors.NoStimulatorsDefined, "No stimulators has been defined for the LIO device");
                validator.Leave();
                return false;
            }
            validator.Leave();
            return true;
        }
    }
}
