using System.Collections.Generic;
using LabBench.Interface.Setup;

namespace LabBench.Interface
{
    /// <summary>
    /// The amplifiers attached to the inputs of a sweep sampler.
    /// </summary>
    public interface ISweepSamplerSetup
    {
        List<Amplifier> Amplifiers { get; }
    }
}
