/*
 * Declares experiment records, identified by ID and Name, and the store that adds, lists and
 * removes them. The store also returns the experiment definition, protocol and named assets as
 * strings.
 */
using System.Collections.Generic;

namespace LabBench.Storage
{
    public interface IExperimentRecord
    {
        string ID { get; }

        string Name { get; }
    }

    public interface IExperimentStorage
    {
        IList<IExperimentRecord> Experiments { get; }

        IExperimentRecord Add(string id, string name, string experiment, string protocol,
            Dictionary<string, string> assets);

        void Remove(IExperimentRecord record);
        string GetExperiment(IExperimentRecord record);
        string GetProtocol(IExperimentRecord record);
        string GetAsset(IExperimentRecord record, string id);
    }
}
