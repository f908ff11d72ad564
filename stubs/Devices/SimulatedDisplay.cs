// Stand-in for the touch display that LabBench.Instruments.DISPLAY drives over the Inventors.ECP
// device protocol: the hardware is not here. The simulated displays are named by
// LABBENCH_DISPLAY_DEVICES, "Port[:SerialNumber]" separated by ';' (unset: "COM3:1"). A display
// runs the device functions it is given, keeping the bytes of the last uploaded image (function
// 0x12, UploadImage) as the image it shows, and reports each touch a test makes with Click.
using System;
using System.Collections.Generic;
using System.Linq;
using Inventors.ECP;

namespace LabBench.Devices
{
    /// <summary>
    /// A simulated touch display on a serial port.
    /// </summary>
    public class SimulatedDisplay
    {
        private const byte UploadImageCode = 0x12;

        public static IList<SimulatedDisplay> Devices { get; } =
            (Environment.GetEnvironmentVariable("LABBENCH_DISPLAY_DEVICES") is string setting && setting.Trim() != "" ? setting : "COM3:1")
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(entry => entry.Trim().Split(':'))
            .Select(p => new SimulatedDisplay(p[0], p.Length > 1 ? long.Parse(p[1]) : 1))
            .ToList();

        /// <summary>
        /// The display on a port, or null when there is none.
        /// </summary>
        public static SimulatedDisplay Find(string port) =>
            Devices.FirstOrDefault(d => string.Equals(d.Port, port, StringComparison.OrdinalIgnoreCase));

        private SimulatedDisplay(string port, long serialNumber)
        {
            Port = port;
            SerialNumber = serialNumber;
        }

        public string Port { get; }

        public long SerialNumber { get; }

        /// <summary>
        /// The bytes of the last uploaded image, or null before the first upload.
        /// </summary>
        public byte[] Image { get; private set; }

        /// <summary>
        /// Raised for each touch with its position as fractions (0 to 1) of the width and height.
        /// </summary>
        public event EventHandler<(double X, double Y)> Clicked;

        /// <summary>
        /// Simulates a touch on the display.
        /// </summary>
        public void Click(double x, double y) => Clicked?.Invoke(this, (x, y));

        /// <summary>
        /// Runs a device function: the function dispatches itself to Accept.
        /// </summary>
        public int Execute(DeviceFunction function) => function.Dispatch(this);

        public int Accept(DeviceFunction function)
        {
            if (function.Code == UploadImageCode)
                Image = Enumerable.Range(0, function.Request.Length).Select(function.Request.GetByte).ToArray();
            return 0;
        }
    }
}
