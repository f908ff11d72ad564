using LabBench.Interface;

namespace LabBench.Instruments.DAQ
{
    /// <summary>
    /// Registers the LIO connection factory with the connection manager; Run must be called before
    /// LIO connections can be listed or parsed.
    /// </summary>
    public static class DependencyInjector
    {
        public static string Name { get; } = InstrumentType.LIO.ToString();
        public static void Run()
        {
            ConnectionManager.Register(InstrumentType.LIO, new LioFactory());
        }
    }
}
