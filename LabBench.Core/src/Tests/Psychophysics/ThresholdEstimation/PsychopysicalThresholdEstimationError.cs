using LabBench.Core.Stimulation;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    /// <summary>
    /// Error that can occur when setting up a test of the
    /// psychophysical threshold estimation paradigm.
    /// </summary>
    public enum PsychopysicalThresholdEstimationError
    {
        /// <summary>
        /// Values count up from 1, so reordering or inserting members changes the numbers of every
        /// later error.
        /// </summary>
        NoTestID = 1,
        NoChannels,
        NoChannelID,
        /// <summary>
        /// Raised for duplicate channel IDs, as distinct from a missing ID.
        /// </summary>
        ChannelIDsNotUnique,
        NoChannelName,
        NoMaximalIntensity,
        NoStimulus,
        NoResponseAlgorithm
    }
}
