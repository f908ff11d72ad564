using System.Collections.Generic;
using LabBench.Interface.Setup;

namespace LabBench.Interface
{
    /// <summary>
    /// The stimulators attached to the outputs of an analog generator.
    /// </summary>
    public interface IAnalogGeneratorSetup
    {
        List<Stimulator> Stimulators { get; }
    }
}
