/*
 * Serves as the static entry point to the terminal's local state: an XML settings file in a fixed
 * system directory, and a license provider built over a database in that same directory. The
 * static constructor creates both on first use of any member, and most members forward to that one
 * SettingsFile. Changes are persisted immediately, either by chaining Save onto the SettingsFile a
 * setter returns or because the SettingsFile method saves by itself. Protocol calls parse a
 * "name@repository" ID, look up the repository record and ask its Instance for the protocol or an
 * asset.
 */
using LabBench.Interface;
using LabBench.Storage.FileSystem;
using LabBench.Storage.Licensing;
using LabBench.Storage.Repository;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace LabBench.Storage
{
    public static class LocalStorage
    {
        #region Constants

        public static string AppMutex => "972792718acb411eb97f2de0d065ecdd";

        /// <summary>The environment variable LABBENCH_LICENSE_SERVER, when set, replaces this URL.</summary>
        public static string LicenseLocation => Environment.GetEnvironmentVariable("LABBENCH_LICENSE_SERVER") ?? "https://vendor.example/LabBench.Licensing/";

        /// <summary>
        /// The license database lives at SystemDirectory joined with this name, next to the
        /// settings file.
        /// </summary>
        public static string DbName => "Licenses";

        #endregion

        #region Fields

        /// <summary>
        /// There is one settings object for the whole process, loaded once and mutated in place by
        /// the members below.
        /// </summary>
        private static readonly SettingsFile settings;
        private static readonly LicenseProvider licenseProvider;

        #endregion

        /// <summary>
        /// The static constructor runs before the first member of LocalStorage is used. Load may
        /// create the system directory and write a default settings file, so touching any member
        /// can cause disk writes. An exception escaping here makes the type unusable for the rest
        /// of the process.
        /// </summary>
        static LocalStorage()
        {
            settings = SettingsFile.Load();
            licenseProvider = new LicenseProvider(
                Path.Combine(SettingsFile.SystemDirectory, DbName),
                LicenseLocation, KeyStore.PublicKey);
            // Initialize is called here, so any caller of the LicenseProvider property receives a
            // provider that has already been initialized.
            licenseProvider.Initialize();
        }

        public static LicenseProvider LicenseProvider
        {
            get { return licenseProvider; }
        }

        #region Storage

        public static void InitializeLog(ISessionRecord record) => settings.InitializeLog(record);

        /// <summary>
        /// StorageDB.Create refuses a second instance, so this can succeed once per process.
        /// </summary>
        public static StorageDB CreateStorage() => settings.CreateStorage();

        /// <summary>
        /// The getter never returns null, because SettingsFile substitutes a new FileStorageMethod
        /// when none is stored.
        /// </summary>
        public static StorageMethod StorageMethod
        {
            get => settings.StorageMethod;
            set
            {
                // The file is written only when the new value compares unequal to the current one.
                if (value != settings.StorageMethod)
                {
                    settings.StorageMethod = value;
                    settings.Save();
                }
            }
        }

        public static ILogger LogInstance => settings.LogInstance;

        #endregion

        #region General

        public static string VersionInformation
        {
            get
            {
                var version = Assembly.GetAssembly(typeof(LocalStorage)).GetName().Version;
                return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}",
                    version.Major, version.Minor, version.Build);
            }
        }

        public static LogLevel LoggingLevel
        {
            get => settings.LoggingLevel;
            // The setter saves even when the value is unchanged. It only stores the level, and
            // Log.Level picks it up in SettingsFile.InitializeLog.
            set
            {
                settings.LoggingLevel = value;
                settings.Save();
            }
        }

        #endregion

        #region GUI State

        public static bool GuiStateExists(string id) => settings.GuiStateExists(id);

        /// <summary>
        /// SetGuiState returns the SettingsFile itself, so Save can be chained onto it and the
        /// change reaches disk right away. RemoveGuiState works the same way.
        /// </summary>
        public static void SetGuiState(string id, string content) => settings.SetGuiState(id, content).Save();

        public static string GetGuiState(string id) => settings.GetGuiState(id);

        public static void RemoveGuiState(string id) => settings.RemoveGuiState(id).Save();

        #endregion

        #region Instrument Maps

        public static bool InstrumentMapExists(string id) => settings.InstrumentMapExists(id);

        public static void SetInstrumentMap(string id, string content) => settings.SetInstrumentMap(id, content).Save();

        public static string GetInstrumentMap(string id) => settings.GetInstrumentMap(id);

        public static void RemoveInstrumentMap(string id) => settings.RemoveInstrumentMap(id).Save();

        #endregion

        #region Protocol Repositories

        /// <summary>
        /// This is the repository ID that SettingsFile checks for when it seeds the default
        /// repository from RepositoryLocation.
        /// </summary>
        public static string RepositoryID => "labbench.io";

        /// <summary>The environment variable LABBENCH_REPOSITORY, when set, replaces this URL.</summary>
        public static string RepositoryLocation => Environment.GetEnvironmentVariable("LABBENCH_REPOSITORY") ?? "https://vendor.example/LabBench.Protocols/repo/";

        public static bool RepositoryExists(string id) => settings.RepositoryExists(id);

        /// <summary>
        /// The list wrapper is read-only, but the RepositoryRecord objects inside it are the stored
        /// ones.
        /// </summary>
        public static IList<RepositoryRecord> Repositories => settings.Repositories.AsReadOnly();

        public static RepositoryRecord GetRepository(string id) => settings.GetRepository(id);

        /// <summary>
        /// No Save is chained here because SettingsFile.AddRepository saves by itself.
        /// RemoveRepository needs the explicit Save.
        /// </summary>
        public static RepositoryRecord AddRepository(string location) => settings.AddRepository(location);

        public static void RemoveRepository(string id) => settings.RemoveRepository(id).Save();

        public static string RetrieveProtocol(string id) => RetrieveProtocol(new ProtocolID(id));

        public static string RetrieveProtocol(ProtocolID pid)
        {
            if (pid == null) throw new ArgumentNullException(nameof(pid));
            if (!RepositoryExists(pid.Repository)) throw new InvalidOperationException($"Repository [ {pid.Repository} ] does not exists in the system");
            
            var repo = GetRepository(pid.Repository);
            return repo.Instance.RetrieveProtocol(pid);
        }

        /// <summary>
        /// The string overload rejects null or empty arguments and parses the ID, which throws
        /// ArgumentException for malformed IDs. The ProtocolID overload checks only pid.
        /// </summary>
        public static byte[] RetrieveProtocolDataAsset(string protocolId, string assetId)
        {
            if (string.IsNullOrEmpty(protocolId)) throw new ArgumentNullException(nameof(protocolId));
            if (string.IsNullOrEmpty(assetId)) throw new ArgumentNullException(nameof(assetId));

            return RetrieveProtocolDataAsset(new ProtocolID(protocolId), assetId);
        }

        public static byte[] RetrieveProtocolDataAsset(ProtocolID pid, string assetId)
        {
            if (pid == null) throw new ArgumentNullException(nameof(pid));
            if (!RepositoryExists(pid.Repository)) throw new InvalidOperationException($"Repository [ {pid.Repository} ] does not exists in the system");
            
            var repo = GetRepository(pid.Repository);
            return repo.Instance.RetrieveDataAsset(pid, assetId);
        }

        public static string RetrieveProtocolStringAsset(string protocolId, string assetId)
        {
            if (string.IsNullOrEmpty(protocolId)) throw new ArgumentNullException(nameof(protocolId));
            if (string.IsNullOrEmpty(assetId)) throw new ArgumentNullException(nameof(assetId));

            return RetrieveProtocolStringAsset(new ProtocolID(protocolId), assetId);
        }

        public static string RetrieveProtocolStringAsset(ProtocolID pid, string assetId)
        {
            if (pid == null) throw new ArgumentNullException(nameof(pid));
            if (!RepositoryExists(pid.Repository)) throw new InvalidOperationException($"Repository [ {pid.Repository} ] does not exists in the system");
            
            var repo = GetRepository(pid.Repository);
            return repo.Instance.RetrieveStringAsset(pid, assetId);
        }

        #endregion

        #region XML 

        /// <summary>
        /// There are four cases. If the file exists it is deserialized, and a null result is
        /// replaced with new T() when create is true. If the file is missing and create is true, a
        /// new T() is written to disk and returned. If the file is missing and create is false, the
        /// result is null. Deserialization and IO exceptions propagate.
        /// </summary>
        public static T LoadXML<T>(string filename, bool create = true) where T : class, new()
        {
            T result = null;
            if (File.Exists(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (var reader = new StreamReader(filename))
                {
                    using (var xml = XmlReader.Create(reader))
                    {
                        result = (T)serializer.Deserialize(xml);
                        if (result == null)
                        {
                            if (create)
                            {
                                result = new T();
                            }
                        }
                    }
                }
            }
            else
            {
                if (create)
                {
                    result = new T();
                    SaveXML(filename, result);
                }
            }

            return result;
        }

        /// <summary>
        /// StreamWriter creates the file or overwrites it entirely, writing UTF-8 text.
        /// </summary>
        public static void SaveXML<T>(string filename, T instance) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (var writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, instance);
            }
        }

        #endregion

        #region Inner types

        /// <summary>
        /// Holds one id/content pair for the settings XML. Content is written as a base64
        /// attribute, so text with line breaks or markup round-trips intact: Content "abc" is
        /// stored as "YWJj".
        /// </summary>
        public class StoredObject
        {
            public StoredObject()
            {
            }

            public StoredObject(string id, string content)
            {
                ID = id;
                Content = content;
            }

            [XmlAttribute("id")]
            public string ID { get; set; }

            [XmlAttribute("content")]
            public string EncodedContent
            {
                // Content must be non-null when serialized, because Base64Encode passes it to
                // Encoding.UTF8.GetBytes.
                get { return Content.Base64Encode(); }
                set { Content = value.Base64Decode(); }
            }

            [XmlIgnore]
            public string Content { get; set; }
		}

        /// <summary>
        /// Manages the settings for the terminal
        /// </summary>
        [XmlRoot("settings-file")]
        public class SettingsFile
        {
            /// <summary>
            /// These lists are get-only. XmlSerializer fills such List properties by adding to the
            /// existing instance.
            /// </summary>
            [XmlArray("gui_states")]
            [XmlArrayItem("state")]
            public List<StoredObject> GuiStates { get; } = new List<StoredObject>();

            [XmlArray("instrument_maps")]
            [XmlArrayItem("maps")]
            public List<StoredObject> InstrumentMaps { get; } = new List<StoredObject>();

            [XmlArray("protocol-repositories")]
            [XmlArrayItem("repository")]
            public List<RepositoryRecord> Repositories { get; } = new List<RepositoryRecord>();

            #region Settings

            [XmlAttribute("log-level")]
            public LogLevel LoggingLevel { get; set; } = LogLevel.Debug;

            private StorageMethod _storageMethod;
            [XmlElement("file-storage", typeof(FileStorageMethod))]
            public StorageMethod StorageMethod
            {
                // When nothing is stored, each get returns a fresh FileStorageMethod that is never
                // kept. Changes made to that object are lost unless it is assigned back through
                // the setter.
                get => _storageMethod ?? new FileStorageMethod();
                set => _storageMethod = value;
            }

            #endregion

            #region Log Instance

            /// <summary>
            /// This is not serialized and stays null until InitializeLog runs.
            /// </summary>
            [XmlIgnore]
            public PersistentLog LogInstance { get; private set; } = null;

            #endregion

            #region Storage

            public StorageDB CreateStorage() => StorageDB.Create(this.StorageMethod);

            #endregion

            #region Gui State

            public bool GuiStateExists(string id) => GuiStates.Any(s => s.ID == id);

            public string GetGuiState(string id)
            {
                if (!GuiStateExists(id)) throw new ArgumentException(
                    $"GuiState [ {id} ] does not exists");

                return GuiStates.Find(s => s.ID == id).Content;

            }

            /// <summary>
            /// An existing ID has its entry replaced at the same index, which keeps list order;
            /// otherwise the entry is appended. This method therefore never creates duplicate IDs.
            /// Nothing is saved here.
            /// </summary>
            public SettingsFile SetGuiState(string id, string content)
            {
                if (GuiStateExists(id))
                {
                    var state = GuiStates.Find(c => c.ID == id);
                    GuiStates[GuiStates.IndexOf(state)] = new StoredObject(id, content);
                }
                else
                {
                    GuiStates.Add(new StoredObject(id, content));
                }
                
                return this;
            }

            /// <summary>
            /// Removing a missing ID is a silent no-op, unlike RemoveRepository, which throws.
            /// </summary>
            public SettingsFile RemoveGuiState(string id)
            {
                if (GuiStateExists(id))
                {
                    var state = GuiStates.Find(c => c.ID == id);
                    GuiStates.Remove(state);
                }

                return this;
            }

            #endregion

            #region Instrument Map 

            public bool InstrumentMapExists(string id) => InstrumentMaps.Any(s => s.ID == id);

            public string GetInstrumentMap(string id)
            {
                if (!InstrumentMapExists(id)) throw new ArgumentException(
                    $"Instrument Map [ {id} ] does not exists");

                return InstrumentMaps.Find(s => s.ID == id).Content;

            }

            public SettingsFile SetInstrumentMap(string id, string content)
            {
                if (InstrumentMapExists(id))
                {
                    var state = InstrumentMaps.Find(c => c.ID == id);
                    InstrumentMaps[InstrumentMaps.IndexOf(state)] = new StoredObject(id, content);
                }
                else
                {
                    InstrumentMaps.Add(new StoredObject(id, content));
                }

                return this;
            }

            public SettingsFile RemoveInstrumentMap(string id)
            {
                if (InstrumentMapExists(id))
                {
                    var state = InstrumentMaps.Find(c => c.ID == id);
                    InstrumentMaps.Remove(state);
                }

                return this;
            }

            #endregion

            #region Protocol Repositories

            public bool RepositoryExists(string id) => Repositories.Any(s => s.ID == id);

            public RepositoryRecord GetRepository(string id)
            {
                if (!RepositoryExists(id)) throw new ArgumentException(
                    $"Repository [ {id} ] does not exists");

                return Repositories.Find(s => s.ID == id);
            }

            /// <summary>
            /// For a new ID the record is appended. For an existing ID, only Location on the stored
            /// record is updated. The returned object is always the freshly created record, not
            /// necessarily the one kept in Repositories. Both branches save.
            /// </summary>
            public RepositoryRecord AddRepository(string location)
            {
                var record = RepositoryRecord.Create(location);

                if (!RepositoryExists(record.ID))
                {
                    Repositories.Add(record);
                    Save();
                }
                else
                {
                    var repo = GetRepository(record.ID);
                    repo.Location = record.Location;
                    Save();
                }

                return record;
            }

            public SettingsFile RemoveRepository(string id)
            {
                if (RepositoryExists(id))
                {
                    var repo = GetRepository(id);
                    Repositories.Remove(repo);
                }
                else
                {
                    // Unlike the GUI-state and instrument-map removals, a missing repository is
                    // treated as an error.
                    throw new InvalidOperationException(
                        $"Repository [ {id} ] does not exists in the system");
                }

                return this;
            }

            #endregion

            #region Log 

            /// <summary>
            /// PersistentLog asks StorageDB for the session's log storage, so StorageDB must have
            /// been created first. The new log then becomes the global logger, and the stored level
            /// is applied.
            /// </summary>
            public void InitializeLog(ISessionRecord record)
            {
                LogInstance = new PersistentLog(record);
                Log.SetLogger(LogInstance);
                Log.Level = LoggingLevel;
            }

            #endregion
            #region Loading

            /// <summary>
            /// Adds the default protocol repository if it is not already present.
            /// </summary>
            private void InitializeReposities()
            {
                if (!RepositoryExists(RepositoryID))
                {
                    var repo = RepositoryRecord.Create(RepositoryLocation);
                    Repositories.Add(repo);
                }
            }

            /// <summary>
            /// The directory is created hidden if it is missing. An existing file is deserialized
            /// as is, without re-adding the default repository. A missing file produces defaults
            /// with the seeded repository, saved to disk. Any exception in these steps, such as
            /// unreadable XML, is swallowed, and fresh defaults are saved over the state file. An
            /// exception thrown by that final Save escapes.
            /// </summary>
            public static SettingsFile Load()
            {
                SettingsFile result = new SettingsFile();
                try
                {
                    string systemDirectory = SystemDirectory;
                    string stateFile = StateFile;

                    if (!Directory.Exists(systemDirectory))
                    {
                        DirectoryInfo info = Directory.CreateDirectory(SystemDirectory);
                        info.Attributes |= FileAttributes.Hidden;
                    }

                    if (File.Exists(stateFile))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SettingsFile));
                        using (var reader = new StreamReader(StateFile))
                        {
                            using (var xml = XmlReader.Create(reader))
                            {
                                result = (SettingsFile)serializer.Deserialize(xml);
                            }
                        }
                    }
                    else
                    {
                        result.InitializeReposities();
                        result.Save();
                    }
                }
                catch
                {
                    result = new SettingsFile();
                    result.InitializeReposities();
                    result.Save();
                }

                return result;
            }

            /// <summary>
            /// Each call rewrites the whole state file from the current in-memory state.
            /// </summary>
            public void Save()
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SettingsFile));
                using (var writer = new StreamWriter(StateFile))
                {
                    serializer.Serialize(writer, this);
                }

                Log.Debug("Settings saved");
            }

            #endregion

            #region Static Methods

            /// <summary>
            /// Both the settings file and the license database are placed under this fixed
            /// directory.
            /// </summary>
            public static string SystemDirectory => "C:\\LabBench27";

            private static string StateFile => Path.Combine(SystemDirectory, "labbench-settings.xml");

            #endregion
        }

        #endregion

        public static string BasePath => SettingsFile.SystemDirectory;
    }
}
