using System;
using System.Xml.Serialization;

namespace LabBench.Core.Tests
{
    /// <summary>
    /// Type of response region
    /// </summary>
    public enum RegionType
    {
        /// <summary>
        /// XML uses the hyphenated names, so member renames leave parsing unchanged.
        /// </summary>
        [XmlEnum("single-response")] SingleResponse,
        [XmlEnum("compound-response")] CompoundResponse
    }
}
