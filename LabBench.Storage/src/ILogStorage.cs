/*
 * Declares access to one session record's log: read, append and delete.
 */
using System.Collections.Generic;

namespace LabBench.Storage
{
    public interface ILogStorage
    {
        ISessionRecord Record { get; }

        IList<LogEntry> GetEntries();

        void Add(LogEntry entry);

        void Remove();
    }
}
