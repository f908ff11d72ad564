using System.Collections.Generic;
using System.Linq;
using LabBench.Devices;
using LabBench.Interface;

namespace LabBench.Instruments.DISPLAY
{
    /// <summary>
    /// A display on a serial port; Value is the port.
    /// </summary>
    public class DisplayConnection : IConnection
    {
        public string Value { get; }

        public DisplayConnection(string connection)
        {
            this.Value = connection;
        }

        public IInstrument Create()
        {
            return new DisplayDevice() { Connection = this };
        }

        /// <summary>
        /// Succeeds only when a display answers on the port; its serial number gives the identity.
        /// </summary>
        public bool Verify(out string information, out string identity)
        {
            var device = SimulatedDisplay.Find(Value);
            information = device != null ? $"DISPLAY (serial number {device.SerialNumber})" : "";
            identity = device != null ? $"{DependencyInjector.Name}-{device.SerialNumber}" : null;
            return device != null;
        }

        public void Test(ITestReporter reporter)
        {
        }
    }

    /// <summary>
    /// Offers one connection per display found; Parse accepts any port and leaves checking to
    /// Verify.
    /// </summary>
    class DisplayFactory : IConnectionFactory
    {
        public List<IConnection> GetPossibleConnections() =>
            SimulatedDisplay.Devices.Select(device => (IConnection)new DisplayConnection(device.Port)).ToList();

        public IConnection Parse(string connection)
        {
            return new DisplayConnection(connection);
        }
    }
}
