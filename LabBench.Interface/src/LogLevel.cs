namespace LabBench.Interface
{
    /// <summary>
    /// Severity of a log entry, lowest first. The names are written to log files and the
    /// settings file and parsed back from them.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Status,
        Error
    }
}
