using LabBench.Core.Persistence;
using LabBench.Core.Stimulation;
using LabBench.Core.Tests.ArbitraryWaveforms;
using LabBench.Core.Tests.Stimulation;
using LabBench.Interface.Experiment;
using System.Xml.Serialization;
using static LabBench.Core.XmlTools.XmlTools;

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
