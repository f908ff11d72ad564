using System.Collections.Generic;
using System.Linq;

namespace LabBench.Export
{
    /// <summary>
    /// A row vector of numbers (1 x n).
    /// </summary>
    public class DataVector : DataObject
    {
        public DataVector(string name, IEnumerable<double> values) : base(name) => Values = values.ToArray();

        public double[] Values { get; }
    }
}
