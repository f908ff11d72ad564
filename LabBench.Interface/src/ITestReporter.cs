namespace LabBench.Interface
{
    /// <summary>
    /// Receives the outcome of a connection test.
    /// </summary>
    public interface ITestReporter
    {
    }
}
