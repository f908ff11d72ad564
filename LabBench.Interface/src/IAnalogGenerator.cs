using System.Collections.Generic;
using LabBench.Interface.Stimuli;

namespace LabBench.Interface
{
    /// <summary>
    /// An instrument that generates stimuli on its analog outputs, one stimulus per output.
    /// </summary>
    public interface IAnalogGenerator : IInstrument
    {
        List<AnalogGeneratorParameters> AnalogGeneratorParameters { get; }

        void Generate(int updateRate, params IStimulus[] stimuli);
    }
}
