using System.Collections.Generic;

namespace LabBench.Interface
{
    /// <summary>
    /// Finds and parses the connections of one instrument type.
    /// </summary>
    public interface IConnectionFactory
    {
        List<IConnection> GetPossibleConnections();

        IConnection Parse(string connection);
    }
}
