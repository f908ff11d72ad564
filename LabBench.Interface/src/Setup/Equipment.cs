using System.Xml.Serialization;

namespace LabBench.Interface.Setup
{
    /// <summary>
    /// Hardware attached to a device in the experimental setup, such as a stimulator or an
    /// amplifier.
    /// </summary>
    public abstract class Equipment
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
