using System.Xml.Serialization;

namespace LabBench.Interface.Setup
{
    /// <summary>
    /// A voltage controlled current stimulator: a control voltage of MaximalVoltage gives its
    /// full scale output of MaximalIntensity, and the output is proportional to the voltage.
    /// </summary>
    public abstract class Stimulator : Equipment
    {
        /// <summary>
        /// The output range of the stimulator, i.e. its output at full scale input [mA].
        /// </summary>
        [XmlAttribute("maximal-intensity")]
        public double MaximalIntensity { get; set; }

        /// <summary>
        /// The control voltage that gives full scale output [V].
        /// </summary>
        [XmlAttribute("maximal-voltage")]
        public double MaximalVoltage { get; set; } = 10;

        /// <summary>
        /// The control voltage [V] for a stimulus intensity [mA].
        /// </summary>
        public double Convert(double intensity) => intensity * MaximalVoltage / MaximalIntensity;
    }
}
