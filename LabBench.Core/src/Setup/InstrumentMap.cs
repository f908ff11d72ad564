/*
 * Maps setup device IDs to instrument IDs, read from repeated mapping elements with id and device
 * attributes. Looking up an absent ID throws ArgumentException, so callers check Exists first.
 */
using LabBench.Interface.Setup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Setup
{
    public class InstrumentMap
    {
        public string GetDevice(string id)
        {
            if (!Exists(id)) throw new ArgumentException("Device with id " + id + " does not exists in the map");
            // If IDs repeat, this lookup and the indexer both use the first mapping in list order.
            return Map.First(m => m.ID == id).Device;
        }

        [XmlElement("mapping")]
        public List<Mapping> Map { get; } = new List<Mapping>();
        public Mapping this[string id]
        {
            get
            {
                if (!Map.Any(m => m.ID == id)) throw new ArgumentException("No mappin found for [ " + id + " ]");
                return Map.Find(m => m.ID == id);
            }
        }
        public bool Exists(string id)
        {
            return Map.Any(m => m.ID == id);
        }

        public class Mapping
        {
            [XmlAttribute("id")]
            public string ID { get; set; }
            [XmlAttribute("device")]
            public string Device { get; set; }
        }
    }
}
