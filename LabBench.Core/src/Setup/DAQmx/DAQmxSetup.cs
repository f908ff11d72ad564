using LabBench.Interface;
using LabBench.Interface.Setup;
using LabBench.Interface.Setup.Stimulators;
using LabBench.Interface.Validation;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Setup.DAQmx
{
    public class DAQmxSetup : DeviceSetup
    {
        [XmlIgnore]
        public override InstrumentType InstrumentType => InstrumentType.DAQmx;
        /// <summary> Xml definition of the hardware stimulators </summary>
        [XmlElement("stimulators")]
        public DeviceGeneratorSetup Stimulators { get; set; }
        /// <summary> Xml definition of the hardware amplifiers </summary>
        [XmlElement("amplifiers")]
        public DeviceSweepSamplerSetup Amplifiers { get; set; }

        /// <summary> Initialize a DAQmx device given the stimulator and amplifier definitions </summary>
        public override void Initialize(IInstrument instrument)
        {
            // Stimulators and amplifiers are optional; each is handed to the instrument only when
            // defined, stimulators before amplifiers.
            if (Stimulators != null) instrument.Initialize(Stimulators);
            if (Amplifiers != null) instrument.Initialize(Amplifiers);
        }
        /// <summary> Get all hardware equipment attached to the device </summary>
        public override List<Equipment> GetEquipment()
        {
            var v = new List<Equipment>();
            // Equipment is listed in the same order, stimulators then amplifiers.
            if (Stimulators != null) v.AddRange(Stimulators.Stimulators);
            if (Amplifiers != null) v.AddRange(Amplifiers.Amplifiers);
            return v;
        }

        /// <summary>
        /// No checks are made, so a DAQmx device with neither section passes validation.
        /// </summary>
        public override bool Validate(ValidationResultCollection validator)
        {
            return true;
        }
    }

    /// <summary>
    /// Each child element name chooses the stimulator type, so DS5 and NoxiSTIM units can be mixed
    /// in one list.
    /// </summary>
    public class DeviceGeneratorSetup : IAnalogGeneratorSetup
    {
        /// <summary> xml definition of the generators.
        /// </summary>
        [XmlElement("ds5", typeof(DS5))]
        [XmlElement("noxistim", typeof(NoxiSTIM))]
        public List<Stimulator> Stimulators { get; } = new List<Stimulator>();
    }
    /// <summary>
    /// Only generic amplifiers are read from XML; other element names are not deserialized into
    /// this list.
    /// </summary>
    public class DeviceSweepSamplerSetup : ISweepSamplerSetup
    {
        /// <summary> Xml definition of the amplifiers making up the
        /// device stimulators </summary>
        [XmlElement("generic-amplifier", typeof(LabBench.Interface.Setup.Amplifiers.GenericAmplifier))]
        public List<Amplifier> Amplifiers { get; } = new List<Amplifier>();
    }
}
