/*
 * Forwards each log entry to an optional LogControl and to at most one extra logger attached
 * later, skipping whichever of the two is absent.
 */
using LabBench.Interface;
using System;

namespace LabBench.Runner
{
    public class LogMonitor : ILogger
    {
        private LogControl Owner { get; }

        public LogMonitor(LogControl owner)
        {
            this.Owner = owner;
        }

        private ILogger monitor;

        public void Add(DateTime time, LogLevel level, string message)
        {
            if (this.Owner != null) this.Owner.Add(time,level, message);
            if (monitor != null)
            {
                monitor.Add(time,level, message);
            }
        }

        public void AddMonitor(ILogger log)
        {
            // Replaces any logger attached before rather than adding a second one.
            this.monitor = log;
        }

        public void Initialize()
        {
            this.Owner?.Initialize();
        }
    }
}
