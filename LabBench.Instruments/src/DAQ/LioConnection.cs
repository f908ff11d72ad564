using System.Collections.Generic;
using System.Linq;
using LabBench.Devices;
using LabBench.Interface;

namespace LabBench.Instruments.DAQ
{
    /// <summary>
    /// A LIO box on a serial port; Value is the port.
    /// </summary>
    public class LioConnection : IConnection
    {
        public string Value { get; }

        public LioConnection(string connection)
        {
            this.Value = connection;
        }

        public IInstrument Create()
        {
            return new LioDevice() { Connection = this };
        }

        /// <summary>
        /// Succeeds only when a LIO box answers on the port; its serial number gives the identity.
        /// </summary>
        public bool Verify(out string information, out string identity)
        {
            var device = SimulatedLioBox.Find(Value);
            information = device != null ? $"LIO (serial number {device.SerialNumber})" : "";
            identity = device != null ? $"{DependencyInjector.Name}-{device.SerialNumber}" : null;
            return device != null;
        }

        public void Test(ITestReporter reporter)
        {
        }
    }

    /// <summary>
    /// Offers one connection per LIO box found; Parse accepts any port and leaves checking to
    /// Verify.
    /// </summary>
    class LioFactory : IConnectionFactory
    {
        public List<IConnection> GetPossibleConnections() =>
            SimulatedLioBox.Devices.Select(device => (IConnection)new LioConnection(device.Port)).ToList();

        public IConnection Parse(string connection)
        {
            return new LioConnection(connection);
        }
    }
}
