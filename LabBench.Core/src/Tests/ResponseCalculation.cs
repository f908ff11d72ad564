/*
 * Lists ways to compute a response value, serialized as hyphenated lowercase XML names.
 */
using System.Xml.Serialization;

namespace LabBench.Core.Tests
{
    public enum ResponseCalculation
    {
        [XmlEnum("peak-to-peak")] PeakToPeak,
        [XmlEnum("positive-peak")] PositivePeak,
        [XmlEnum("negative-peak")] NegativePeak,
        [XmlEnum("area")] Area
    }
}
