/*
 * Exposes an ExperimentTable through the IExperimentStorage interface by passing every add, remove
 * and lookup call straight to the table, which does the validation and file work. ExperimentRecord
 * is the table's entry, with its id and name saved as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{
    public class ExperimentRecord : IExperimentRecord
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        public override string ToString() => "ID:" + ID + " " + Name;
    }

    public class ExperimentStorage : IExperimentStorage
    {
        private readonly ExperimentTable table;

        public ExperimentStorage(ExperimentTable table)
        {
            // A null table is rejected here, so every forwarded call can rely on the table being
            // present.
            if (table == null) throw new ArgumentNullException(nameof(table));

            this.table = table;
        }

        /// <summary>
        /// ConvertAll builds a new list that is then wrapped read-only, so callers cannot change
        /// the table through it, and later adds or removes do not show up in a list already
        /// returned.
        /// </summary>
        public IList<IExperimentRecord> Experiments => table.Experiments.ConvertAll<IExperimentRecord>(e => e).AsReadOnly();

        public IExperimentRecord Add(string id, string name, string experiment, string protocol, Dictionary<string, string> assets) => table.Add(id, name, experiment, protocol, assets);


        public void Remove(IExperimentRecord record) => table.Remove(record);

        public string GetExperiment(IExperimentRecord record) => table.GetExperiment(record);

        public string GetProtocol(IExperimentRecord record) => table.GetProtocol(record);

        public string GetAsset(IExperimentRecord record, string id) => table.GetAsset(record, id);
    }
}
