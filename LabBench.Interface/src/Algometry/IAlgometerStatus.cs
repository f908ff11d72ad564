using System.Collections.Generic;

namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// One status update of a pressure algometer; pressures are given per cuff.
    /// </summary>
    public interface IAlgometerStatus
    {
        IList<double> ActualPressure { get; }

        IList<double> FinalPressure { get; }

        double VasScore { get; }

        double FinalVasScore { get; }

        AlgometerStopCondition StopCondition { get; }

        bool StopPressed { get; }

        /// <summary>
        /// The number of updates since the stimulation started, at 20 updates per second.
        /// </summary>
        int UpdateCounter { get; }
    }
}
