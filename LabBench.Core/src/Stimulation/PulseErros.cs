using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
    /// <summary>
    /// Error when constructing a stimulus.
    /// </summary>
    public enum PulseErros
    {
        /// <summary>
        /// Numbering starts at 0, unlike the stimulus errors, so NoIntensity equals default.
        /// </summary>
        NoIntensity = 0,
        NoDuration,
        NoDelay
    }
}
