/*
 * A language entry read from XML, and ToString returns Name so that lists display it.
 */
using System.Xml.Serialization;

namespace LabBench.Core {
    public class Language {
        [XmlAttribute("code")]
        public string Code { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }


        public override string ToString() => Name;
    }
}
