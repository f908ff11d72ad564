namespace LabBench.Interface
{
    /// <summary>
    /// A value with its index.
    /// </summary>
    public class Pair<T1, T2>
    {
        public Pair(T1 value, T2 index)
        {
            Value = value;
            Index = index;
        }

        public T1 Value { get; }

        public T2 Index { get; }
    }
}
