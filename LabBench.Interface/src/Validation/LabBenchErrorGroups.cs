namespace LabBench.Interface.Validation
{
    /// <summary>
    /// Error groups of the experimental setup and its devices. Numbered apart from ErrorGroup, so
    /// their error codes never coincide with those of ErrorGroup.
    /// </summary>
    public enum LabBenchErrorGroups
    {
        ExperimentSetupError = 101,
        LabBenchIOErrors
    }
}
