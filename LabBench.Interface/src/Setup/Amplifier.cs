using System;
using System.Xml.Serialization;

namespace LabBench.Interface.Setup
{
    /// <summary>
    /// An amplifier in front of a sampled input. Its input range, Minimum to Maximum, shrinks as
    /// its gain grows; OnGainChanged tells when the gain, and with it the range, changes.
    /// </summary>
    public abstract class Amplifier : Equipment
    {
        /// <summary>
        /// What the amplifier records.
        /// </summary>
        [XmlElement("signal")]
        public Signal Signal { get; set; }

        public abstract double Maximum { get; }

        public abstract double Minimum { get; }

        /// <summary>
        /// Raised with the new gain after the gain has changed.
        /// </summary>
        public event EventHandler<double> OnGainChanged;

        protected void NotifyGainChanged(double gain) => OnGainChanged?.Invoke(this, gain);
    }
}
