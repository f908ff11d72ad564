/*
 * Keeps the list of sessions for one experiment as an XML document stored under the experiment's
 * ID with the id "session.table". Each session's data is a separate string keyed by the session's
 * GUID. Initialize loads the table when it exists and otherwise creates and saves an empty one.
 * Add, Update and Remove change storage and the in-memory list, then Save rewrites the whole
 * table.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{
    [XmlRoot("session-table")]
    public class SessionTable : FileStorageComponent
    {
        private IExperimentRecord experiment;

        public static bool TableExists(FileStorage storage, IExperimentRecord record)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            return storage.Exists(record.ID, "session.table");
        }

        [XmlElement("session")] public System.Collections.Generic.List<SessionRecord> Sessions { get; } = new System.Collections.Generic.List<SessionRecord>();

        /// <summary>
        /// Deserialization leaves Storage, the private experiment field and each record's
        /// Experiment unset, so they are restored here before the table is used.
        /// </summary>
        public static SessionTable Load(FileStorage storage, IExperimentRecord experiment)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            if (experiment == null)
            {
                throw new ArgumentNullException(nameof(experiment));
            }

            var retValue = storage.Retrieve<SessionTable>(experiment.ID, "session.table");
            retValue.Storage = storage;
            retValue.Sessions.ForEach(s => s.Experiment = experiment);
            retValue.experiment = experiment;

            return retValue;
        }

        public string GetSession(ISessionRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Two checks give separate errors: the session is missing from the table, or it is
            // listed but has no stored data under the table's experiment ID.
            if (!Exists(record.ID))
            {
                throw new InvalidOperationException("Session [ " + record.ID + " ] was not found");
            }

            var sess = this[record.ID];
            if (!Storage.Exists(experiment.ID, sess.ID))
            {
                throw new InvalidOperationException("Session data [ " + sess.ID + " ] was not found in the system");
            }

            return Storage.RetrieveString(experiment.ID, sess.ID);
        }

        public static SessionTable Create(FileStorage storage, IExperimentRecord experiment)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            if (experiment == null)
            {
                throw new ArgumentNullException(nameof(experiment));
            }

            // Saving at once makes TableExists return true for later Initialize calls, even while
            // the table has no sessions.
            var retValue = new SessionTable {experiment = experiment, Storage = storage};
            retValue.Save();

            return retValue;
        }

        public static SessionTable Initialize(FileStorage storage, IExperimentRecord experiment)
        {
            return TableExists(storage, experiment) ? Load(storage, experiment) : Create(storage, experiment);
        }

        public void Save()
        {
            Storage.StoreString(experiment.ID, "session.table", this.ToXml());
            LabBench.Interface.Log.Debug("Session Table saved [ " + experiment.ID + "@session.table ]");
        }

        public bool Exists(string id)
        {
            return Sessions.Any(s => s.ID == id);
        }

        public bool Exists(ISessionRecord session)
        {
            return Sessions.Any(s => s.ID == session.ID);
        }
        
        public SessionRecord this[string id]
        {
            get
            {
                // Returns null for an unknown ID instead of throwing, as First would on no match.
                return Exists(id) ? Sessions.First(s => s.ID == id) : null;
            }
        }

        /// <summary>
        /// Session data is stored under the given experiment's ID, while Save writes the table
        /// under the table's own experiment ID. An empty name or session is also rejected with
        /// ArgumentNullException.
        /// </summary>
        public ISessionRecord Add(IExperimentRecord experiment, string name, string session)
        {
            if (experiment == null)
            {
                throw new ArgumentNullException(nameof(experiment));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(session))
            {
                throw new ArgumentNullException(nameof(session));
            }

            // Number is the count before adding, so with three sessions listed the new one gets 3;
            // the ID is a new GUID, which also names the session's data entry.
            var sess = new SessionRecord
            {
                ID = Guid.NewGuid().ToString(),
                Name = name,
                Completed = false,
                Experiment = experiment,
                Number = Sessions.Count,
            };

            // Session data is stored before the entry is added and the table saved, so a table
            // entry always points at data that was already written.
            Storage.StoreString(experiment.ID, sess.ID, session);
            Sessions.Add(sess);
            Save();

            return sess;
        }

        public void Update(ISessionRecord record, bool completed, string session)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (string.IsNullOrEmpty(session))
            {
                throw new ArgumentNullException(nameof(session));
            }

            // A record not in the table is ignored without error; otherwise its data is
            // overwritten and the completed flag is persisted with the table.
            if (Exists(record))
            {
                var sess = this[record.ID];
                sess.Completed = completed;
                Storage.StoreString(experiment.ID, sess.ID, session);
                Save();
            }
        }

        public void Remove(ISessionRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (Exists(record))
            {
                var sess = this[record.ID];
                // The log is fetched before anything is deleted and removed after the data. The
                // table entry goes last and is then saved, so a failure in an earlier step leaves
                // the session still listed.
                var log = Storage.GetLog(record);
                Storage.Remove(experiment.ID, record.ID);
                log.Remove();
                Sessions.Remove(sess);
                Save();
            }
        }
    }
}
