/*
 * Declares the storage back end: connection, clearing, backup and restore, and access to
 * experiments, sessions, logs and users. Raw data is addressed by a group and an id; the file
 * tables use an experiment ID or null as the group.
 */
using System;

namespace LabBench.Storage
{
    public enum StorageType
    {
        File,
    }

    public enum UserType
    {
        Operator,
        Investigator,
        Administrator,
    }

    public interface IStorageProvider : IDisposable
    {
        bool Connected { get; }

        void Connect(string connection, bool create);

        void Disconnect();

        void Clear();

        string Backup();

        void Restore(string backup);

        IExperimentStorage Experiments { get; }

        ISessionStorage GetSessionStorage(IExperimentRecord record);

        string RetrieveString(string group, string id);

        T Retrieve<T>(string group, string id) where T : class;

        void StoreString(string group, string id, string data);

        void Remove(string group, string id);

        void RemoveAllAssests(string group);

        ILogStorage GetLog(ISessionRecord record);

        IUserStorage Users { get; }
    }
}
