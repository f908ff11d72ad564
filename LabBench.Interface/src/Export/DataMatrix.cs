namespace LabBench.Export
{
    /// <summary>
    /// A matrix of numbers, indexed [row, column].
    /// </summary>
    public class DataMatrix : DataObject
    {
        public DataMatrix(string name, double[,] values) : base(name) => Values = values;

        public double[,] Values { get; }
    }
}
