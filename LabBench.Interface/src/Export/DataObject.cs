namespace LabBench.Export
{
    /// <summary>
    /// A named node of exported data: a field of a struct, or an item of an array (where the name
    /// may be empty and is not written).
    /// </summary>
    public abstract class DataObject
    {
        protected DataObject(string name) => Name = name;

        public string Name { get; }
    }
}
