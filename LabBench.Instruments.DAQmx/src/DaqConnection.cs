/*
 * Wraps a DAQmx device name as a connection. The factory wraps every device name that the local
 * DAQmx system reports, or any string passed to Parse, and Create returns a DaqDevice bound to
 * that connection. Verify checks the name against the local device list. If the name is present,
 * it loads the device to report its product type and an identity made of the instrument type name
 * plus either the serial number or "SIMULATED".
 */
using System.Collections.Generic;
using System.Linq;
using LabBench.Interface;
using NationalInstruments.DAQmx;

namespace LabBench.Instruments.DAQmx
{
    public class DaqConnection : IConnection
    {
        public string Value { get; }

        public DaqConnection(string connection)
        {
            this.Value = connection;
        }
        public IInstrument Create()
        {
            return new DaqDevice() { Connection = this };

        }

        public bool Verify(out string information, out string identity)
        {
            var appDevices = DaqSystem.Local.Devices;
            // With no device list, Verify reports failure with empty information and a null
            // identity, the same result as an unknown name.
            if (appDevices == null)
            {
                information = "";
                identity = null;
                return false;
            }
            // This is an exact, case-sensitive match against the reported device names.
            if (appDevices.Any(d => d == Value))
            {
                Device device = DaqSystem.Local.LoadDevice(Value);
                information = device.ProductType;

                if (device.IsSimulated)
                    identity = $"{DependencyInjector.Name}-SIMULATED";
                else
                    identity = $"{DependencyInjector.Name}-{device.SerialNumber}";

                return true;
            }
            else
            {
                information = "";
                identity = null;
                return false;
            }
        }

        public void Test(ITestReporter reporter)
        {
        }
    }

    class DaqFactory : IConnectionFactory
    {
        public List<IConnection> GetPossibleConnections()
        {
            var connections = new List<IConnection>();

            foreach (var connection in DaqSystem.Local.Devices)
            {
                connections.Add(new DaqConnection(connection));
            }
            return connections;
        }

        /// <summary>
        /// No check is made here, so an unknown name is only caught later by Verify.
        /// </summary>
        public IConnection Parse(string connection)
        {
            return new DaqConnection(connection);
        }
    }
}
