using System.Collections.Generic;
using LabBench.Interface;
using Xunit;

namespace LabBench.Tests.Interface
{
    public class ConnectionManagerTests
    {
        private class Factory : IConnectionFactory
        {
            public List<IConnection> GetPossibleConnections() => new List<IConnection>();

            public IConnection Parse(string connection) => null;
        }

        [Fact]
        public void ARegisteredFactoryIsFoundAndListed()
        {
            // A type of its own, so that the drivers' factories stay registered for other tests.
            var type = (InstrumentType)98;
            var factory = new Factory();
            ConnectionManager.Register(type, factory);

            Assert.Same(factory, ConnectionManager.GetFactory(type));
            Assert.Contains(type, ConnectionManager.GetInstruments());
        }

        [Fact]
        public void AnUnregisteredTypeHasNoFactory()
        {
            // No driver registers a value outside the enum.
            var unregistered = (InstrumentType)99;

            Assert.Null(ConnectionManager.GetFactory(unregistered));
            Assert.DoesNotContain(unregistered, ConnectionManager.GetInstruments());
        }
    }
}
