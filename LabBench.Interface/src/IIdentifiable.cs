namespace LabBench.Interface
{
    /// <summary>
    /// An object that is known by its ID.
    /// </summary>
    public interface IIdentifiable
    {
        string ID { get; }
    }
}
