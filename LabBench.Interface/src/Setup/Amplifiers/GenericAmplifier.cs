using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Interface.Setup.Amplifiers
{
    /// <summary>
    /// An amplifier with a symmetric output range of ±MaximalOutputVoltage, so its input range is
    /// ±MaximalOutputVoltage / Gain.
    /// </summary>
    public class GenericAmplifier : Amplifier
    {
        private double gain = 1;

        /// <summary>
        /// The largest output of the amplifier [V].
        /// </summary>
        [XmlAttribute("maximal-output-voltage")]
        public double MaximalOutputVoltage { get; set; }

        /// <summary>
        /// The gain settings the amplifier offers.
        /// </summary>
        [XmlElement("gain-value")]
        public List<GenericGain> GainValues { get; } = new List<GenericGain>();

        /// <summary>
        /// The gain in use; setting a new value raises OnGainChanged.
        /// </summary>
        [XmlAttribute("gain")]
        public double Gain
        {
            get => gain;
            set
            {
                if (gain == value)
                    return;

                gain = value;
                NotifyGainChanged(gain);
            }
        }

        public override double Maximum => MaximalOutputVoltage / Gain;

        public override double Minimum => -Maximum;
    }
}
