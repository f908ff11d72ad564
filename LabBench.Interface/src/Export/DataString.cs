namespace LabBench.Export
{
    /// <summary>
    /// A text (null is written as an empty text).
    /// </summary>
    public class DataString : DataObject
    {
        public DataString(string name, string value) : base(name) => Value = value;

        public string Value { get; }
    }
}
