/*
 * Holds one immutable log message with its level and time. PersistentLog creates one per Add call
 * and hands it to the session's log storage.
 */
using System;
using LabBench.Interface;

namespace LabBench.Storage
{
    public class LogEntry
    {
        public LogEntry(DateTime time, LogLevel level, string message)
        {
            Time = time;
            Level = level;
            Message = message;
        }

        public DateTime Time { get; }

        public LogLevel Level { get; }

        public string Message { get; }
    }
}
