using System.Collections.Generic;
using System.Linq;

namespace LabBench.Export
{
    /// <summary>
    /// A list of nodes of any kind: a MATLAB cell array (1 x n), a JSON array.
    /// </summary>
    public class DataArray : DataObject
    {
        public DataArray(string name, IEnumerable<DataObject> items) : base(name) => Items = items.ToList();

        public IReadOnlyList<DataObject> Items { get; }
    }
}
