using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
    /// <summary>
    /// Errors when creating a ramp stimulus.
    /// </summary>
    public enum RampErrors
    {
        /// <summary>
        /// Starts at 0, so NoIntensity is also the default value of this enum.
        /// </summary>
        NoIntensity = 0,
        NoDuration,
        NoDelay
    }
}
