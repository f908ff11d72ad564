using LabBench.Interface;

namespace LabBench.Instruments.CPAR
{
    /// <summary>
    /// Registers the CPAR connection factory for algometers with the connection manager; Run must
    /// be called before CPAR connections can be listed or parsed.
    /// </summary>
    public static class DependencyInjector
    {
        public static string Name { get; } = "CPAR";

        public static void Run()
        {
            ConnectionManager.Register(InstrumentType.Algometry, new CparFactory());
        }
    }
}
