using System.Collections.Generic;

namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// A cuff pressure algometer.
    /// </summary>
    public interface IPressureAlgometer : IInstrument
    {
        AlgometerCompressorMode CompressorMode { get; set; }

        IList<IPressureChannel> Channels { get; }

        bool Ping { get; set; }

        void StartStimulation(AlgometerStopCriterion criterion, bool forcedStart);

        void StopStimulation();

        /// <summary>
        /// The status updates as they arrive, until StopUpdates is called.
        /// </summary>
        IEnumerable<IAlgometerStatus> GetUpdates();

        void StopUpdates();
    }
}
