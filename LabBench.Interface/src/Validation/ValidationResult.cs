namespace LabBench.Interface.Validation
{
    /// <summary>
    /// One issue found by a validation.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(ResultSeverity severity, int errorCode, string message)
        {
            Severity = severity;
            ErrorCode = errorCode;
            Message = message;
        }

        /// <summary>
        /// The group number times 1000 plus the code number, e.g. 4006 for
        /// ErrorGroup.ProtocolError with code 6.
        /// </summary>
        public int ErrorCode { get; }

        public ResultSeverity Severity { get; }

        /// <summary>
        /// The message, preceded by the context it was found in.
        /// </summary>
        public string Message { get; }
    }
}
