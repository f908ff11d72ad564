/*
 * Keeps one process-wide storage instance. Create builds it from a StorageMethod, which produces
 * the IStorageProvider. Every static accessor, including Experiments, Users, GetSessionStorage,
 * GetLog and RetrieveString, goes through Instance, which throws until Create has succeeded.
 * Connect is a separate step that passes the method's decoded connection string to the provider.
 */
using LabBench.Interface;
using LabBench.Storage.FileSystem;
using System;

namespace LabBench.Storage
{
    /// <summary>
    /// Storage infrastructure for the Digital House . Used to load
    /// and save all the state information for the main application,
    /// as well as the configuration files.
    /// </summary>
    public class StorageDB : IDisposable
    {
        #region  Instance

        private static StorageDB instance;

        private static IStorageProvider Provider => Instance.provider;

        /// <summary>
        /// Instance also throws when the StorageMethod's Create returned null, so accessors never
        /// work with a missing provider.
        /// </summary>
        private static StorageDB Instance
        {
            get
            {
                if (instance == null) throw new InvalidOperationException(
                    "Storage system is not created");

                if (instance.provider == null) throw new InvalidOperationException(
                    "StorageProvider is not created");

                return instance;
            }
        }

        public static StorageDB Create(StorageMethod method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));
            // A second Create throws. Dispose does not clear this static field, so even after
            // disposal no new instance can be created.
            if (instance != null) throw new InvalidOperationException("Storage allready created");

            return instance = new StorageDB(method);
        }

        public static void Connect(bool create)
        {
            var instance = StorageDB.Instance;
            // The local variable shadows the static field, but it holds the same instance after
            // the Instance checks. The create flag and the decoded connection string are passed to
            // the provider unchanged.
            instance.provider.Connect(instance.method.Connection, create);
        }

        #endregion

        #region Properties, Fields and Constructors

        private readonly IStorageProvider provider;
        private readonly StorageMethod method;

        /// <summary>
        /// Constructor for the <see cref="StorageDB"/> infrastructure. This object
        /// is a singleton so the constructor should not be called by user code.
        /// </summary>
        /// <param name="method"></param>
        /// <exception href="ArgumentNullException">Thrown if the specified method is null</exception>
        private StorageDB(StorageMethod method)
        {
            // The method is kept so that Connect can later read its Connection string.
            if (method == null) throw new ArgumentNullException(nameof(method));

            this.provider = method.Create();
            this.method = method;
        }

        #endregion

        #region Experiments

        public static IExperimentStorage Experiments => Provider.Experiments;

        #endregion

        #region Sessions

        public static ISessionStorage GetSessionStorage(
            IExperimentRecord record) => Provider.GetSessionStorage(record);

        #endregion

        #region Attachments

        public static string RetrieveString(string experimentId, string id)
            => Provider.RetrieveString(experimentId, id);

        #endregion

        #region Log

        public static ILogStorage GetLog(ISessionRecord record) => Provider.GetLog(record);

        #endregion

        #region User Records

        public static IUserStorage Users => Provider.Users;

        #endregion

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// This is the standard dispose pattern. The provider is disposed at most once, and only
        /// when Dispose is called explicitly, since no finalizer is declared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    provider?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
