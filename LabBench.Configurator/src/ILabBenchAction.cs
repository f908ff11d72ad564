using LabBench.Storage;

namespace LabBench.Configurator
{
    /// <summary>
    /// Interface for command line verbs that can be run by LabBench.Configurator
    /// </summary>
    public interface ILabBenchAction
    {
        /// <summary>
        /// Runs the verb and returns its integer result.
        /// </summary>
        int Execute();
    }
}
