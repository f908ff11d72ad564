using System.Collections.Generic;

namespace LabBench.Interface
{
    /// <summary>
    /// An instrument that records sweeps of Samples samples at SampleRate on its channels.
    /// </summary>
    public interface ISweepSampler : IInstrument
    {
        int SampleRate { get; set; }

        int Samples { get; set; }

        List<ISignalChannel> Channels { get; }

        void StartSampling();

        void StopSampling();

        /// <summary>
        /// Discards the recorded sweep, so Sweep is null until the next one is recorded.
        /// </summary>
        void ResetSampling();

        /// <summary>
        /// The last recorded sweep, one array of samples per channel, or null when none is
        /// recorded.
        /// </summary>
        List<double[]> Sweep { get; }
    }
}
