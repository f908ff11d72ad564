/*
 * Abstract base for an instrument's device configuration, keyed by an XML "id" attribute.
 * Subclasses report their instrument type, take an instrument in Initialize, list their equipment
 * and record problems into a validation collection.
 */
using System;
using LabBench.Core.Setup;
using LabBench.Interface;
using LabBench.Interface.Setup;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Setup
{
    [XmlRoot("device-setup")]
    public abstract class DeviceSetup : IIdentifiable
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlIgnore]
        public abstract InstrumentType InstrumentType { get; }

        /// <summary>
        /// Not serialized, so it has to be assigned in code after the setup is loaded.
        /// </summary>
        [XmlIgnore]
        public String Device { get; set; }

        public abstract void Initialize(IInstrument instrument);

        public abstract List<Equipment> GetEquipment ();

        public abstract bool Validate(Interface.Validation.ValidationResultCollection validator);      
    }
}
