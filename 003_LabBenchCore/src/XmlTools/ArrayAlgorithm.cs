using System.Xml.Serialization;
using static LabBench.Core.XmlTools.XmlTools;

namespace LabBench.Core.XmlTools
{
    public enum ArrayAlgorithm
    {
        /// <summary>
        /// Percentwise is read from the XML name "geomspace", not from its own member name.
        /// </summary>
        [XmlEnum("linspace")] Linspace,
        [XmlEnum("logspace")] Logspace,
        [XmlEnum("geomspace")] Percentwise
    }
}
