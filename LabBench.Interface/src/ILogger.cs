using System;

namespace LabBench.Interface
{
    /// <summary>
    /// A sink for log entries.
    /// </summary>
    public interface ILogger
    {
        void Initialize();

        void AddMonitor(ILogger log);

        void Add(DateTime time, LogLevel level, string message);
    }
}
