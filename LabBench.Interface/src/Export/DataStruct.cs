using System.Collections.Generic;
using System.Linq;

namespace LabBench.Export
{
    /// <summary>
    /// Named fields: a MATLAB struct, a JSON object.
    /// </summary>
    public class DataStruct : DataObject
    {
        public DataStruct(string name, IEnumerable<DataObject> fields) : base(name) => Fields = fields.ToList();

        public IReadOnlyList<DataObject> Fields { get; }
    }
}
