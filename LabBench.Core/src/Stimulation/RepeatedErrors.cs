using System.Xml.Schema;
using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
    /// <summary>
    /// Error occuring when creating a repeated stimulus
    /// </summary>
    public enum RepeatedErrors
    {
        /// <summary>
        /// Starts at 0; NoStimulus is therefore the default, and later members count upward.
        /// </summary>
        NoStimulus = 0,
        NoDelay,
        NoPeriod,
        NoRepetitions
    }
}
