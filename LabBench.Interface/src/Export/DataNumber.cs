namespace LabBench.Export
{
    /// <summary>
    /// A single number (a 1 x 1 double).
    /// </summary>
    public class DataNumber : DataObject
    {
        public DataNumber(string name, double value) : base(name) => Value = value;

        public double Value { get; }
    }
}
