using System;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics
{
    /// <summary>
    /// Type of recorded data.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Continuesly acquired data.
        /// </summary>
        [XmlEnum("contineous")] CONTINEOUS,
        /// <summary>
        /// Single data point corresponding to subject response.
        /// </summary>
        [XmlEnum("single-sample")] SINGLE_SAMPLE
    }
}
