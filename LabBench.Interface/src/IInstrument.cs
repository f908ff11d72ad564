namespace LabBench.Interface
{
    /// <summary>
    /// An instrument driver.
    /// </summary>
    public interface IInstrument
    {
        bool Ready { get; }

        bool Error { get; }

        /// <summary>
        /// What the operator should do when the instrument is not ready or in error.
        /// </summary>
        string Advice { get; }

        /// <summary>
        /// The identity of the hardware, which is recorded in the results.
        /// </summary>
        string Identity { get; }

        IConnection Connection { get; }

        void StartInstrument();

        void StopInstrument();

        void Initialize(IAnalogGeneratorSetup setup);

        void Initialize(ISweepSamplerSetup setup);
    }
}
