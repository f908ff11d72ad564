/*
 * Writes each log message to the session's log storage obtained from StorageDB and forwards it to
 * at most one monitor logger. Add holds a lock, so concurrent calls store and forward one at a
 * time, in the same order.
 */
using LabBench.Interface;
using System;

namespace LabBench.Storage
{

    public class PersistentLog : ILogger
    {
        private ILogger monitor;
        private readonly ILogStorage storage;
        private readonly object lockObject = new object();

        public PersistentLog(ISessionRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            monitor = null;
            storage = StorageDB.GetLog(record);
        }

        public void Initialize()
        {
        }

        public void AddMonitor(ILogger log)
        {
            // A later call replaces the previous monitor rather than adding a second one.
            monitor = log;
        }

        public void Add(DateTime time, LogLevel level, string message)
        {
            lock (lockObject)
            {
                var entry = new LogEntry(time, level, message);
                storage.Add(entry);

                monitor?.Add(time, level, message);
            }
        }
    }
}
