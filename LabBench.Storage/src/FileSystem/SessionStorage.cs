/*
 * Exposes one experiment's sessions by passing each call to a shared SessionTable, supplying its
 * own Experiment when adding. Sessions returns a fresh read-only copy on each read, so a copy
 * already taken does not reflect later changes.
 */
using System;
using System.Collections.Generic;

namespace LabBench.Storage.FileSystem
{
    public class SessionStorage : ISessionStorage
    {
        private readonly SessionTable table;
        public IExperimentRecord Experiment { get; }

        public IList<ISessionRecord> Sessions => table.Sessions.ConvertAll(e => (ISessionRecord)e).AsReadOnly();

        public SessionStorage(SessionTable table, IExperimentRecord experiment)
        {
            this.table = table ?? throw new ArgumentNullException(nameof(table));
            // Experiment is not null-checked here; with a null value, Add fails in
            // SessionTable.Add.
            Experiment = experiment;
        }

        public ISessionRecord Add(string name, string session)
        {
            return table.Add(Experiment, name, session);
        }

        public void Update(ISessionRecord record, bool completed, string session)
        {
            table.Update(record, completed, session);
        }

        public void Remove(ISessionRecord record)
        {
            table.Remove(record);
        }

        public string GetSession(ISessionRecord record)
        {
            return table.GetSession(record);
        }
    }
}
