/*
 * Configures a pressure algometer device in the experimental setup. Its only setting is the
 * compressor mode, read from an XML attribute, and Initialize copies it onto the instrument.
 */
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Setup;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Setup.CPAR
{
    public class CPARSetup : DeviceSetup
    {
        [XmlIgnore]
        public override InstrumentType InstrumentType => InstrumentType.Algometry;

        [XmlAttribute("compressor-mode")]
        public AlgometerCompressorMode CompressorMode { get; set; }

        /// <summary>
        /// The algometer has no attached equipment, so this list is always empty.
        /// </summary>
        public override List<Equipment> GetEquipment()
        {
            return new List<Equipment>();
        }

        public override void Initialize(IInstrument instrument)
        {
            // The instrument must implement IPressureAlgometer; any other instrument, including
            // null, throws rather than being skipped.
            if (instrument is IPressureAlgometer algo)
            {
                algo.CompressorMode = CompressorMode;
            }
            else
            {
                throw new InvalidOperationException("Instrument is not an algometer");
            }
        }

        public override bool Validate(ValidationResultCollection validator)
        {
            return true;
        }
    }
}
