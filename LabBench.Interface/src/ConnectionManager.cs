using System.Collections.Generic;
using System.Linq;

namespace LabBench.Interface
{
    /// <summary>
    /// The registry of connection factories, one per instrument type, filled by the drivers at
    /// start-up.
    /// </summary>
    public static class ConnectionManager
    {
        private static readonly Dictionary<InstrumentType, IConnectionFactory> factories = new Dictionary<InstrumentType, IConnectionFactory>();

        /// <summary>
        /// Registers the factory for a type; a later registration replaces an earlier one.
        /// </summary>
        public static void Register(InstrumentType type, IConnectionFactory factory) => factories[type] = factory;

        /// <summary>
        /// The factory for a type, or null when no driver has registered one.
        /// </summary>
        public static IConnectionFactory GetFactory(InstrumentType type) =>
            factories.TryGetValue(type, out IConnectionFactory factory) ? factory : null;

        /// <summary>
        /// The instrument types that have a factory.
        /// </summary>
        public static IEnumerable<InstrumentType> GetInstruments() => factories.Keys.OrderBy(type => type).ToList();
    }
}
