using System.Collections.Generic;
using System.Linq;
using LabBench.Devices;
using LabBench.Interface;

namespace LabBench.Instruments.CPAR
{
    /// <summary>
    /// The connection to a cuff pressure algometer, given by its port.
    /// </summary>
    public class CparConnection : IConnection
    {
        public string Value { get; }

        public CparConnection(string connection)
        {
            Value = connection;
        }

        public IInstrument Create()
        {
            return new CparAlgometer() { Connection = this };
        }

        /// <summary>
        /// Succeeds only when an algometer answers at the port; its identity is "CPAR-" followed by
        /// its serial number. Otherwise information is empty and identity is null.
        /// </summary>
        public bool Verify(out string information, out string identity)
        {
            var device = SimulatedCuffAlgometer.Find(Value);
            if (device == null)
            {
                information = "";
                identity = null;
                return false;
            }
            information = "Cuff pressure algometer";
            identity = $"{DependencyInjector.Name}-{device.SerialNumber}";
            return true;
        }

        public void Test(ITestReporter reporter)
        {
        }
    }

    /// <summary>
    /// Offers one connection per algometer port; Parse accepts any port and leaves checking to
    /// Verify.
    /// </summary>
    class CparFactory : IConnectionFactory
    {
        public List<IConnection> GetPossibleConnections()
        {
            return SimulatedCuffAlgometer.Devices.Select(d => (IConnection)new CparConnection(d.Port)).ToList();
        }

        public IConnection Parse(string connection)
        {
            return new CparConnection(connection);
        }
    }
}
