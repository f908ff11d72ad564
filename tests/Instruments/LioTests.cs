/*
 * Checks the LIO driver against the simulated box on COM4. The first test finds the box among the
 * factory's possible connections and verifies its identity. The second generates a ramp through
 * the box and reads back its update rate and output buffer.
 */
using System.Linq;
using LabBench.Devices;
using LabBench.Interface;
using Xunit;

namespace LabBench.Tests.Instruments
{
    public class LioTests
    {
        /// <summary>
        /// Runs the DAQ dependency injector before asking ConnectionManager for the LIO factory, so
        /// each test gets the factory through the same setup.
        /// </summary>
        private static IConnectionFactory Factory()
        {
            LabBench.Instruments.DAQ.DependencyInjector.Run();
            return ConnectionManager.GetFactory(InstrumentType.LIO);
        }

        [Fact]
        public void TheSimulatedBoxIsListedAndVerified()
        {
            // Single throws unless exactly one listed connection has the value COM4.
            var connection = Factory().GetPossibleConnections().Single(c => c.Value == "COM4");

            Assert.True(connection.Verify(out string information, out string identity));
            Assert.Equal("LIO-1", identity);
        }

        [Fact]
        public void TheGeneratorOutputsTheStimulus()
        {
            // The same connection string is parsed and created as an IAnalogGenerator, then
            // initialized with the one-DS5 setup before it is started.
            var generator = (IAnalogGenerator)Factory().Parse("COM4").Create();
            generator.Initialize(new TestGeneratorSetup());
            generator.StartInstrument();

            generator.Generate(10000, new TestRamp());

            generator.StopInstrument();
            var box = SimulatedLioBox.Find("COM4");
            Assert.Equal(10000, box.UpdateRate);
            // A 10 ms ramp at 10000 samples per second spans 100 intervals, so there are 101
            // samples including both ends.
            Assert.Equal(101, box.Output.GetLength(1));
            Assert.Equal(2.0, box.Output[0, 40], 6); // 4 ms into the ramp: 4 mA, through 20 mA / 10 V
        }
    }
}
