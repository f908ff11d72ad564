namespace LabBench.Interface.Validation
{
    /// <summary>
    /// Severity of a validation result, lowest first. Error and Fatal make a validation fail.
    /// </summary>
    public enum ResultSeverity
    {
        Information,
        Warning,
        Error,
        Fatal
    }
}
