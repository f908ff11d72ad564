/*
 * Exposes the stimulators of an analog generator setup through a get-only list property.
 */
using LabBench.Interface;
using LabBench.Interface.Setup.Amplifiers;
using LabBench.Interface.Stimuli;
using NationalInstruments.DAQmx;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LabBench.Instruments.DAQmx.Setup
{
    public class AnalogGeneratorSetup : IAnalogGeneratorSetup
    {
        public List<LabBench.Interface.Setup.Stimulator> Stimulators { get; }
    }
}
