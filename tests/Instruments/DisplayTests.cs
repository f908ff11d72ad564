/*
 * Uses the simulated display on COM3 through its connection factory, checking its identity, an
 * image upload and a reported click. Each test starts the instrument, acts, and stops it before
 * inspecting results.
 */
using System.Linq;
using LabBench.Devices;
using LabBench.Interface;
using Xunit;

namespace LabBench.Tests.Instruments
{
    public class DisplayTests
    {
        private static IConnectionFactory Factory()
        {
            LabBench.Instruments.DISPLAY.DependencyInjector.Run();
            return ConnectionManager.GetFactory(InstrumentType.Display);
        }

        [Fact]
        public void TheSimulatedDisplayIsListedAndVerified()
        {
            var connection = Factory().GetPossibleConnections().Single(c => c.Value == "COM3");

            Assert.True(connection.Verify(out string information, out string identity));
            Assert.Equal("Display-1", identity);
        }

        [Fact]
        public void AnImageIsUploadedToTheDisplay()
        {
            var display = (IDisplay)Factory().Parse("COM3").Create();
            display.StartInstrument();
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

            // The image bytes must reach the simulated display unchanged.
            display.Display(png, DisplayAction.TOTAL, 0);

            display.StopInstrument();
            Assert.Equal(png, SimulatedDisplay.Find("COM3").Image);
        }

        [Fact]
        public void AClickIsReported()
        {
            var display = (IDisplay)Factory().Parse("COM3").Create();
            display.StartInstrument();
            // Clears earlier clicks so exactly one position is expected below.
            display.ResetClick();

            SimulatedDisplay.Find("COM3").Click(0.25, 0.75);

            display.StopInstrument();
            Assert.True(display.IsClicked);
            var click = Assert.Single(display.GetClickedPositions());
            // Positions come back as the same fractions of the display that were clicked.
            Assert.Equal(0.25, click.X);
            Assert.Equal(0.75, click.Y);
        }
    }
}
