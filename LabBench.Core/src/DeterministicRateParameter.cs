/*
 * A rate parameter that always returns the fixed integer read from XML.
 */
using System.Xml.Serialization;

namespace LabBench.Core {
    public class DeterministicRateParameter : RateParameter {
        [XmlAttribute("value")]
        public int Parameter { get; set; }
        public override int GetValue() => Parameter;
    }
}
