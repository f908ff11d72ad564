/*
 * Registers the DAQmx connection factory under the DAQmx instrument type, whose text also prefixes
 * device identities.
 */
using LabBench.Interface;

namespace LabBench.Instruments.DAQmx
{
    public static class DependencyInjector
    {
        public static string Name { get; } = InstrumentType.DAQmx.ToString();
        public static void Run()
        {
            ConnectionManager.Register(InstrumentType.DAQmx, new DaqFactory());
        }
    }
    
}
