namespace LabBench.Interface
{
    /// <summary>
    /// A connection to one instrument, given by its connection string.
    /// </summary>
    public interface IConnection
    {
        string Value { get; }

        /// <summary>
        /// Creates the driver for the instrument at this connection.
        /// </summary>
        IInstrument Create();

        /// <summary>
        /// Checks that an instrument answers at this connection; identity is the key its licence
        /// is issued for.
        /// </summary>
        bool Verify(out string information, out string identity);

        void Test(ITestReporter reporter);
    }
}
