using System.Xml.Serialization;

namespace LabBench.Interface.Setup.Amplifiers
{
    /// <summary>
    /// One gain setting offered by a generic amplifier.
    /// </summary>
    public class GenericGain
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("gain")]
        public double Gain { get; set; }
    }
}
