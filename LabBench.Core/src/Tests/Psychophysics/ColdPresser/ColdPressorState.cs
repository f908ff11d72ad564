using LabBench.Core.Stimulation;
using LabBench.Interface;

namespace LabBench.Core.Tests.Psychophysics.ColdPresser
{
    /// <summary>
    /// State of the cold pressor.
    /// </summary>
    public enum ColdPressorState
    {
        /// <summary>
        /// Explicit zero makes IDLE the default; the order lists states from idle to completed.
        /// </summary>
        IDLE = 0,
        PENDING,
        READY,
        /// <summary>
        /// PDT states come before PTT, with PDT_COMPLETE marking the step between the two
        /// thresholds.
        /// </summary>
        PDT,
        PDT_COMPLETE,
        PTT,
        COMPLETED
    }
}
