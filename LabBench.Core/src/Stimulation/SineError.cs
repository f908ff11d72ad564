using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
    /// <summary>
    /// Error to occur when creating sine stimulus.
    /// </summary>
    public enum SineError
    {
        /// <summary>
        /// Starts at 1, so zero is not a sine error; NoFrequency ends up as 4.
        /// </summary>
        NoIntensity = 1,
        NoDuration,
        NoDelay,
        NoFrequency
    }
}
