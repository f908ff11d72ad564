/*
 * Implements the storage provider on plain files inside a "fs" subdirectory of the configured
 * location. Connect reads the location from an XML connection string, makes sure the directories
 * exist, and loads the experiment and user tables. Other components read and write named strings
 * through StoreString, RetrieveString and related methods. Each name is a flat file, optionally
 * prefixed "group@" to tie it to an experiment. Experiments, Users and session storage hand out
 * fresh wrappers on every call, and these wrappers share the tables held here.
 */
using System;
using System.IO;
using System.Text;
using LabBench.Interface;

namespace LabBench.Storage.FileSystem
{
    public class FileStorage : IStorageProvider, IDisposable
    {
        /// <summary>
        /// This holds the "fs" directory returned by VerifyConnection, not the configured location,
        /// and every file name is built under it.
        /// </summary>
        string path;

        ExperimentTable experimentTable;
        UserTable userTable;
        public bool Connected { get; private set; }

        /// <summary>
        /// Checks the location first and then its "fs" subdirectory, creating each one only when
        /// create is true. A missing directory with create false, or a failed creation, becomes an
        /// ArgumentException.
        /// </summary>
        private string VerifyConnection(string location, bool create)
        {
            string databasePath = Path.Combine(location, "fs");
            if (!Directory.Exists(location))
            {
                if (create)
                {
                    try
                    {
                        Directory.CreateDirectory(location);
                    }
                    catch (Exception e)
                    {
                        throw new ArgumentException("Unable to create the directory [ " + location + " ] that LabBench needs for storing its data (Reason: " + e.Message + ").");
                    }
                }
                else
                {
                    throw new ArgumentException("Unable to access directory [ " + location + " ] in which to the LabBench data is stored.");
                }
            }

            if (!Directory.Exists(databasePath))
            {
                if (create)
                {
                    try
                    {
                        Directory.CreateDirectory(databasePath);
                    }
                    catch (Exception e)
                    {
                        throw new ArgumentException("Unable to create the directory [ " + databasePath + " ] that LabBench needs for storing its data (Reason: " + e.Message + ").");
                    }
                }
                else
                {
                    throw new ArgumentException("Unable to access directory [ " + databasePath + " ] in which to the LabBench data is stored.");
                }
            }
            return databasePath;
        }

        public void Connect(string connection, bool create)
        {
            // The connection string is the XML form of a FileSystemConnection, as built by
            // FileStorageMethod.
            var info = connection.ToObject<FileSystemConnection>();
            if (info != null)
            {
                path = VerifyConnection(info.Location, create);

                // The tables must be initialized after path is set, because they read their files
                // through FileName.
                experimentTable = ExperimentTable.Initialize(this);
                userTable = UserTable.Initialize(this);

                Connected = true;
            }
            else
            {
                throw new ArgumentException("Parameter [ connection ] did not hold a valid FileSystemConnection");
            }
        }

        public void Disconnect()
        {
        }

        public void Clear()
        {
            // Deletes only the top-level files in "fs". Because the table files are gone as well,
            // the following Initialize calls create empty tables.
            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                File.Delete(file);
            }
            Connected = true;

            experimentTable = ExperimentTable.Initialize(this);
            userTable = UserTable.Initialize(this);
        }

        public string Backup()
        {
            throw new NotSupportedException("Backup is not supported by the file storage");
        }

        public void Restore(string backup)
        {
            throw new NotSupportedException("Restore is not supported by the file storage");
        }
        /// <summary>
        /// A new wrapper is built on each access, but every wrapper shares the one experimentTable
        /// loaded at Connect or Clear.
        /// </summary>
        public IExperimentStorage Experiments => new ExperimentStorage(experimentTable);

        public ISessionStorage GetSessionStorage(IExperimentRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // The session table is loaded again on every call rather than cached here.
            var sessionTable = SessionTable.Initialize(this, record);
            return new SessionStorage(sessionTable, record);
        }

        /// <summary>
        /// Maps a group and id to a path in the flat directory. A null or empty group gives
        /// "fs/id", and group "e1" with id "protocol" gives "fs/e1@protocol".
        /// </summary>
        string FileName(string group, string id)
        {

            if (String.IsNullOrEmpty(group))
            {
                return Path.Combine(path, id);
            }
            else
            {
                return Path.Combine(path, group + "@" + id);
            }
        }
        /// <summary>
        /// Throws the same way as RetrieveString when the file is missing, and then deserializes
        /// the text into T.
        /// </summary>
        public T Retrieve<T>(string group, string id) where T : class => RetrieveString(group, id).ToObject<T>();

        public string RetrieveString(string group, string id)
        {
            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (!File.Exists(FileName(group, id))) throw new InvalidOperationException("Error the file [ " + id + " ] does not exist");

            return File.ReadAllText(FileName(group, id), Encoding.UTF8);

        }

        public void StoreString(string group, string id, string data)
        {
            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (data == null) throw new ArgumentNullException(nameof(data));

            File.WriteAllText(FileName(group, id), data, Encoding.UTF8);
        }

        public void Remove(string group, string id)
        {
            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (!File.Exists(FileName(group, id))) throw new InvalidOperationException("Object [ " + id + " ] does not exists");

            File.Delete(FileName(group, id));
        }

        public void RemoveAllAssests(string group)
        {
            // Matches every file named "group@..." in the store directory. Files written with no
            // group are never matched.
            var files = Directory.GetFiles(path, group + "@*");
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        public bool Exists(string group, string id) => File.Exists(FileName(group, id));

        /// <summary>
        /// The log storage gets the "fs" directory directly, not the files managed through
        /// FileName.
        /// </summary>
        public ILogStorage GetLog(ISessionRecord record)
        {
            return new LogStorage(path, record);
        }
        public IUserStorage Users => new UserStorage(userTable);

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The dispose pattern here only sets the flag, because this class keeps no open handles;
        /// files are opened and closed on each call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {

                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
