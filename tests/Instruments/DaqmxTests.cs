/*
 * Uses the simulated DAQmx board Dev1 through its connection factory. The tests check its
 * identity, a generated ramp coming back in a sampled sweep, and a button press read from a
 * digital line. Setups are passed in with Initialize before StartInstrument, and sampling is
 * started before generating so the sweep covers the stimulus.
 */
using System.Linq;
using System.Threading;
using LabBench.Instruments.DAQmx.Setup;
using LabBench.Interface;
using NationalInstruments.DAQmx;
using Xunit;

namespace LabBench.Tests.Instruments
{
    public class DaqmxTests
    {
        private static IConnectionFactory Factory()
        {
            LabBench.Instruments.DAQmx.DependencyInjector.Run();
            return ConnectionManager.GetFactory(InstrumentType.DAQmx);
        }

        [Fact]
        public void TheSimulatedBoardIsListedAndVerified()
        {
            var connection = Factory().GetPossibleConnections().Single(c => c.Value == "Dev1");

            Assert.True(connection.Verify(out string information, out string identity));
            Assert.Equal("USB-6361", information);
            Assert.Equal("DAQmx-SIMULATED", identity);
        }

        [Fact]
        public void AGeneratedStimulusComesBackInASweep()
        {
            var device = Factory().Parse("Dev1").Create();
            device.Initialize(new TestGeneratorSetup());
            // Two sampler channels, which appear below as A1 and A2.
            device.Initialize(new SweepSamplerSetup(2));
            device.StartInstrument();
            var sampler = (ISweepSampler)device;
            sampler.SampleRate = 10000;
            // 50 samples at 10 kHz make a 5 ms sweep.
            sampler.Samples = 50;

            // Started before the stimulus is generated so the sweep holds the ramp from its start.
            sampler.StartSampling();
            ((IAnalogGenerator)device).Generate(10000, new TestRamp());

            Assert.True(SpinWait.SpinUntil(() => sampler.Sweep != null, 5000));
            device.StopInstrument();
            Assert.Equal(2.0, sampler.Sweep[0][40], 6); // 4 ms into the ramp: 4 mA, through 20 mA / 10 V
            Assert.Equal(50, sampler.Sweep[0].Length);
            Assert.Equal(new[] { "A1", "A2" }, sampler.Channels.Select(c => c.ID));
        }

        [Fact]
        public void AButtonPressIsRead()
        {
            var button = (IButton)Factory().Parse("Dev1").Create();
            button.StartInstrument();
            // Clears any latched press left over from an earlier test.
            button.Reset();

            Device.SetLine("Dev1/port0/line0", false); // the button pulls its line low
            bool latched = SpinWait.SpinUntil(() => button.LatchedActive == ButtonID.BUTTON_1, 2000);
            // Read while the line is still held low, so the button is still reported as active.
            var pressed = button.Active;
            // Released so the shared simulated line is left unpressed.
            Device.SetLine("Dev1/port0/line0", true);

            button.StopInstrument();
            Assert.True(latched);
            Assert.Equal(ButtonID.BUTTON_1, pressed);
            Assert.True(button.ReactionTime >= 0);
        }
    }
}
