using System;
using System.Xml.Serialization;

namespace LabBench.Core.Tests
{
    /// <summary>
    /// Type of pain sensationencountered in threshold estimation task.
    /// </summary>
    public enum PainThresholdMeasurement
    {
        /// <summary>
        /// Pain detection threshold
        /// </summary>
        [XmlEnum("PDT")]
        PDT,

        /// <summary>
        /// Pain tolerance threshold
        /// </summary>
        [XmlEnum("PTT")]
        PTT,

        /// <summary>
        /// Testing pain intensities above and below pain threshold.
        /// </summary>
        [XmlEnum("BOTH")]
        BOTH
    }
}
