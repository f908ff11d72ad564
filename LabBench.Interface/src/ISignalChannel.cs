namespace LabBench.Interface
{
    /// <summary>
    /// An input channel of a sweep sampler.
    /// </summary>
    public interface ISignalChannel
    {
        string ID { get; }

        string Name { get; }
    }
}
