namespace LabBench.Export
{
    /// <summary>
    /// A single truth value.
    /// </summary>
    public class DataBoolean : DataObject
    {
        public DataBoolean(string name, bool value) : base(name) => Value = value;

        public bool Value { get; }
    }
}
