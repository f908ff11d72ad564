/*
 * Algorithm choices read from XML by lowercase token.
 */
using System.Xml.Serialization;

namespace LabBench.Core.XmlTools
{
    public enum ArrayAlgorithm
    {
        [XmlEnum("linspace")] Linspace,
        [XmlEnum("logspace")] Logspace,
        /// <summary>
        /// Serialized as geomspace, not percentwise.
        /// </summary>
        [XmlEnum("geomspace")] Percentwise
    }
}
