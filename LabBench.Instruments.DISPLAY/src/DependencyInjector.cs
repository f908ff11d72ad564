using LabBench.Interface;

namespace LabBench.Instruments.DISPLAY
{
    /// <summary>
    /// Registers the display connection factory with the connection manager; Run must be called
    /// before display connections can be listed or parsed.
    /// </summary>
    public static class DependencyInjector
    {
        public static string Name { get; } = InstrumentType.Display.ToString();
        public static void Run()
        {
            ConnectionManager.Register(InstrumentType.Display, new DisplayFactory());
        }
    }
}
