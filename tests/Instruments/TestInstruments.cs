using System.Collections.Generic;
using LabBench.Instruments;
using LabBench.Interface;
using LabBench.Interface.Setup;
using LabBench.Interface.Setup.Stimulators;
using LabBench.Interface.Stimuli;

namespace LabBench.Tests.Instruments
{
    /// <summary>
    /// The one instrument database of the test run: InstrumentDB can be created once per process.
    /// </summary>
    internal static class TestInstruments
    {
        private static InstrumentDB instruments;

        public static void Use()
        {
            if (instruments != null)
                return;

            instruments = InstrumentDB.Create();
        }
    }

    /// <summary>
    /// One DS5 of 20 mA at 10 V, so a stimulus of x mA is x / 2 V.
    /// </summary>
    internal class TestGeneratorSetup : IAnalogGeneratorSetup
    {
        public List<Stimulator> Stimulators { get; } = new List<Stimulator>() { new DS5() { MaximalIntensity = 20, MaximalVoltage = 10 } };
    }

    /// <summary>
    /// A ramp of 1 mA per ms from 0 to 10 ms.
    /// </summary>
    internal class TestRamp : IRamp
    {
        public double Tmin => 0;

        public double Tmax => 10;

        public double GetValue(double time) => time;

        public double GetSlope(double time) => 1;

        public void Visit(IStimulusVisitor visitor) => visitor.Accept(this);
    }
}
