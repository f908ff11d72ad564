namespace LabBench.Interface
{
    /// <summary>
    /// A value that is read and written under a lock, so it can be shared between threads.
    /// </summary>
    public class SynchronizedProperty<T>
    {
        private readonly object lockObject = new object();
        private T value;

        public SynchronizedProperty(T initial)
        {
            value = initial;
        }

        public T Value
        {
            get { lock (lockObject) return value; }
            set { lock (lockObject) this.value = value; }
        }

        public static implicit operator T(SynchronizedProperty<T> property) => property.Value;
    }
}
