/*
 * Keeps the list of experiments as an XML document named "experiment.table" in the file store, and
 * writes each experiment's definition, protocol and assets as separate files grouped under the
 * experiment id. Initialize either loads the saved table or starts an empty one bound to the
 * store. Add, Remove and the getters check the in-memory list and then read or write through
 * FileStorage. Each change to the list is followed by Save, which rewrites the whole table file.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Storage.FileSystem
{
    [XmlRoot("experiment-table")]
    public class ExperimentTable : FileStorageComponent
    {
        /// <summary>
        /// The table file is stored with a null group, so its file name is just this id, with no
        /// "group@" prefix.
        /// </summary>
        static string StorageID => "experiment.table";

        private static bool TableExists(FileStorage storage)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));
            return storage.Exists(null, StorageID);
        }

        [XmlElement("experiment")]
        public List<ExperimentRecord> Experiments { get; } = new List<ExperimentRecord>();

        public ExperimentTable() { }

        private ExperimentTable(FileStorage storage)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));

            this.Storage = storage;
        }

        private static ExperimentTable Load(FileStorage storage)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));

            // Storage is marked XmlIgnore, so a deserialized table has no store until it is
            // attached on the next line, and Save or Add would fail without it.
            var table = storage.Retrieve<ExperimentTable>(null, StorageID);
            table.Storage = storage;
            return table;
        }

        /// <summary>
        /// A new table is not written to disk here; its file first appears on the first Save, which
        /// is called by Add or Remove.
        /// </summary>
        public static ExperimentTable Initialize(FileStorage storage) => TableExists(storage) ? Load(storage) : new ExperimentTable(storage);

        public void Save() => Storage.StoreString(null, StorageID, this.ToXml());

        /// <summary>
        /// Returns null when no experiment has this id. Otherwise it returns the first match, which
        /// Add keeps unique.
        /// </summary>
        public ExperimentRecord this[string id] => Exists(id) ? Experiments.Find(e => e.ID == id) : null;

        public bool Exists(string id) => Experiments.Any(e => e.ID == id);

        public IExperimentRecord Add(string id, string name, string experiment, string protocol, Dictionary<string, string> assets)
        {
            // Empty strings fail the same way as null and throw ArgumentNullException. Assets are
            // not checked here because a null dictionary is allowed.
            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (String.IsNullOrEmpty(experiment)) throw new ArgumentNullException(nameof(experiment));
            if (String.IsNullOrEmpty(protocol)) throw new ArgumentNullException(nameof(protocol));

            // Ids must be unique, because every file belonging to the experiment is named
            // "id@name" and a second add would overwrite them.
            if (Exists(id)) throw new InvalidOperationException("Experiment [ ID = " + id + " ] all ready exist");

            var record = new ExperimentRecord() { ID = id, Name = name };

            // Order: session table, experiment, protocol, then assets, and the record is added and
            // the table saved last. If a step throws, neither the table nor its file is updated,
            // but files already written remain. A null asset dictionary is allowed.
            SessionTable.Create(Storage, record);
            Storage.StoreString(id, "experiment", experiment);
            Storage.StoreString(id, "protocol", protocol);
            if (assets != null)
            {
                foreach (var asset in assets)
                {
                    Storage.StoreString(id, asset.Key, asset.Value);
                }
            }

            Experiments.Add(record);
            Save();

            return record;
        }

        public bool Remove(IExperimentRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            if (Exists(record.ID))
            {
                var exp = this[record.ID];

                // Deletes every file whose name starts with "id@", which covers the experiment,
                // protocol and asset files written by Add. The record is removed from the list and
                // the table is saved after that.
                Storage.RemoveAllAssests(record.ID);
                Experiments.Remove(exp);
                Save();
                return true;
            }
            else
                return false;
        }

        public void RemoveSession(IExperimentRecord record, string id)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            if (!Exists(record.ID)) throw new InvalidOperationException("Experiment [ " + record.ID + " ] does not exists");
        }


        public string GetExperiment(IExperimentRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // GetExperiment checks the table first, while GetProtocol and GetAsset below go
            // straight to the file. For those two, a missing file surfaces as the
            // InvalidOperationException that RetrieveString throws.
            if (!Exists(record.ID)) throw new InvalidOperationException("Experiment [ ID = " + record.ID + " ] does not exist");

            return Storage.RetrieveString(record.ID, "experiment");
        }

        public string GetProtocol(IExperimentRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return Storage.RetrieveString(record.ID, "protocol");
        }

        public string GetAsset(IExperimentRecord record, string id)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return Storage.RetrieveString(record.ID, id);

        }
    }
}
