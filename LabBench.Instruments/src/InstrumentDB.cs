/*
 * Keeps a single, process-wide list of instrument records that is loaded from and saved to an XML
 * file, and runs a background loop that summarizes the records' state. Create runs the dependency
 * injectors and then deserializes the database. Deserialization calls the public constructor,
 * which starts the polling task. The static API forwards to that one instance, and every access to
 * the records list goes through lockObject. Each change to the list is saved to the file at once.
 * The polling loop derives the Ready, Error and Advice values that other threads read, and Dispose
 * stops the loop and marks every record unused.
 */
using System;
using LabBench.Interface;
using LabBench.Storage;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;

namespace LabBench.Instruments
{
    public class InstrumentDB : IDisposable
    {
        #region singleton private fields
        /// <summary>
        /// Set only by Create. Every static member dereferences it, so Create must run before any
        /// of them is used.
        /// </summary>
        private static InstrumentDB instance;
        /// <summary>
        /// Started in the constructor, so every deserialized or directly constructed instance runs
        /// its own polling loop.
        /// </summary>
        private readonly Task pollingTask;
        #endregion
        #region private fields
        /// <summary>
        /// Guards InstrumentRecords for the static API and the polling loop. C# locks are
        /// reentrant, so AddInstrument can call Exists while it already holds this lock.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly SynchronizedProperty<bool> _running = new SynchronizedProperty<bool>(false);
        private readonly SynchronizedProperty<bool> _ready = new SynchronizedProperty<bool>(false);
        private readonly SynchronizedProperty<bool> _error = new SynchronizedProperty<bool>(false);
        // shared with all other threads, must be thread safe
        private readonly SynchronizedProperty<string> _advice = new SynchronizedProperty<string>("");
        #endregion
        #region xml serializable fields
        /// <summary>
        /// Evaluated on every access, so the path follows LocalStorage.BasePath at the time of each
        /// load or save.
        /// </summary>
        static string DBFilename =>  Path.Combine(LocalStorage.BasePath, "instruments.xml");
        /// <summary>
        /// Excluded from the XML so that the loop flag is never persisted or restored.
        /// </summary>
        [XmlIgnore]
        public bool Running
        {
            get => _running;
            private set => _running.Value = value;
        }
        /// <summary>
        /// Get-only, so XmlSerializer fills this existing list by adding the deserialized records
        /// to it.
        /// </summary>
        [XmlElement("records")]
        public List<InstrumentRecord> InstrumentRecords { get; } = new List<InstrumentRecord>();
        #endregion
        #region constructor
        /// <summary>
        /// This function secures, to have only one instance of InstrumentDB
        /// Serializable objects for example, need a parameterless constructor, which is not possible in this case.
        /// Instead, this InstrumentDB.Create() function can be used to create an InstrumentDB
        /// XmlSerialization will use the default parameterless constructor of InstrumentDB
        /// automatically when creating an InstrumentDB during deserialization.
        /// </summary>
        /// <returns></returns>
        public static InstrumentDB Create()
        {
            // A second call throws, which keeps the single instance that all static members rely
            // on.
            if (instance != null) throw new InvalidOperationException("Instrument database is allready created");
            DAQmx.DependencyInjector.Run();
            DAQ.DependencyInjector.Run();
            CPAR.DependencyInjector.Run();
            DISPLAY.DependencyInjector.Run();
            // The injectors run first, before the saved records are deserialized.
            return instance = LocalStorage.LoadXML<InstrumentDB>(DBFilename, true);
        }
        const int MAX_NUMBER_OF_INSTRUMENTS = 1000;
        /// <summary>
        /// obtain an ID for new instrument connections
        /// </summary>
        /// <param name="equipmentType"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static string GetInstrumentIdentifier(InstrumentType equipmentType, string connection) => instance.InternalGetInstrumentIdentifier(equipmentType, connection);
        /// <summary>
        /// Builds IDs of the form type:number, which the free-slot search below compares against
        /// existing records.
        /// </summary>
        private static string CreateInstrumentId(InstrumentType equipmentType, int n) => $"{equipmentType}:{n}";
        private string InternalGetInstrumentIdentifier(InstrumentType equipmentType)
        {
            lock (lockObject)
            {
                // Tries numbers 1 through 999 and returns the first unused one. For example, with
                // DAQ:1 and DAQ:3 stored it returns DAQ:2. If all 999 are taken, the loop ends and
                // the method throws.
                for (int n = 1; n < MAX_NUMBER_OF_INSTRUMENTS; n++)
                {
                    if (!InstrumentRecords.Any(r=>r.ID == CreateInstrumentId(equipmentType, n))) return CreateInstrumentId(equipmentType, n);
                }
            }
            throw new InvalidOperationException("I give up, too many instruments");
        }
        private string InternalGetInstrumentIdentifier(InstrumentType equipmentType, string connection)
        {
            lock (lockObject)
            {
                // Returns the ID of the first record that matches both type and connection, or the
                // text N/A when none matches.
                return InstrumentRecords.Any(r => r.EquipmentType == equipmentType && r.Connection == connection) ? 
                    InstrumentRecords.First(r => r.EquipmentType == equipmentType && r.Connection == connection).ID : "N/A";
            }
        }
        internal static string GetInstrumentIdentifier(InstrumentType equipmentType) => instance.InternalGetInstrumentIdentifier(equipmentType);

        #endregion
        public InstrumentDB()
        {
            Running = true;
            pollingTask = Task.Run(()=>Run());
        }
        /// <summary>
        /// This is to secure the devices can only be used once at a time.
        /// </summary>
        /// <param name="equipmentType"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        /// 
        #region public API
        public static bool IsUsed(InstrumentType equipmentType, string connection)
        {
            lock(instance.lockObject)
            {
                // Maps each record to whether it matches both the type and the connection, and
                // combines the results with the Or extension.
                return instance.InstrumentRecords.Select(r => r.EquipmentType == equipmentType && r.Connection == connection).Or(r => r);
            }
        }
        /// <summary>
        /// A readonly list of all Instruments records in the database
        /// </summary>
        public static IList<InstrumentRecord> Instruments
        {
            get
            {
                lock(instance.lockObject)
                {
                    // Wraps the live list rather than copying it, so later adds and removes show
                    // through the returned view after the lock is released.
                    return instance.InstrumentRecords.AsReadOnly();
                }
            }
        }
        public static bool Exists(string id)
        {
            lock(instance.lockObject)
            {
                return instance.InstrumentRecords.Any(i => i.ID == id);
            }
        }
        public static InstrumentRecord Get(string id) => instance.InternalGet(id);

        private InstrumentRecord InternalGet(string id)
        {
            lock (lockObject)
            {
                return InstrumentRecords.Any(i=>i.ID==id) ? InstrumentRecords.First(i => i.ID == id) : null;
            }
        }

        public static void Add(InstrumentRecord record) => instance.AddInstrument(record);
        private void AddInstrument(InstrumentRecord record)
        {
            if (record == null) throw new ArgumentNullException("record");
            // ID and Connection must both be non-empty. Connection is also what the lookup by type
            // and connection matches on.
            if (string.IsNullOrEmpty(record.ID)) throw new ArgumentNullException("ID");
            if (string.IsNullOrEmpty(record.Connection)) throw new ArgumentNullException("Connection");
            lock(lockObject)
            {
                // IDs must be unique. A duplicate throws rather than replacing the existing
                // record, and the file is saved only when a record is actually added.
                if (!Exists(record.ID))
                {
                    InstrumentRecords.Add(record);
                    Save();
                }
                else
                {
                    throw new InvalidOperationException("An instrument with ID = " + record.ID + " allready exists in the system");
                }
            }
        }
        private void Save() => LocalStorage.SaveXML(DBFilename, this);
        public static void Remove(string id) => instance.RemoveInstrument(id);

        private void RemoveInstrument(string id)
        {
            // An unknown ID is ignored without error and nothing is saved.
            if (Exists(id))
            {
                InstrumentRecord record = InternalGet(id);
                lock(lockObject)
                {
                    InstrumentRecords.Remove(record);
                    Save();
                }
            }
        }

        public static void RemoveAll() => instance.InternalRemoveAll();
        private void InternalRemoveAll()
        {
            lock(lockObject)
            {
                InstrumentRecords.Clear();
                Save();
            }
        }
        private void Run()
        {
            // Repeats every 50 ms until Dispose clears Running.
            while(Running)
            {
                try
                {
                    lock (lockObject)
                    {
                        if (InstrumentRecords != null)
                        {
                            string advice = "";
                            // Every used record with a non-empty Advice overwrites the previous
                            // value, so the last such record in list order wins. If none has
                            // advice, the result is empty.
                            foreach (InstrumentRecord record in InstrumentRecords)
                            {
                                if (record != null && record.Used)
                                {
                                    if (!string.IsNullOrEmpty(record.Advice))
                                    {
                                        advice = record.Advice;
                                    }
                                }
                            }

                            // Ready and Error are computed only over records marked Used. Ready
                            // combines their Ready flags with And, and Error combines their Error
                            // flags with Or.
                            InternalReady = InstrumentRecords.Where(record => record.Used).And(r => r.Ready);
                            InternalError = InstrumentRecords.Where(record => record.Used).Or(r => r.Error);

                            InternalAdvice = advice;
                        }
                        else
                        {
                            Console.WriteLine("Error: InstrumentsRecord is zero");
                            Log.Error("InstrumentsRecord is zero");
                        }
                    }
                }
                catch(Exception e)
                {
                    // Exceptions are logged and the loop carries on, so one failing pass does not
                    // stop the polling.
                    Log.Error(e.Message);
                    Console.WriteLine(e.Message);
                }
                Thread.Sleep(50);
            }

        }
        [XmlIgnore]
        bool InternalReady
        {
            // The SynchronizedProperty is read through its conversion to bool, which lets callers
            // on other threads read the last polled value.
            get => _ready;
            set => _ready.Value = value;
        }
        [XmlIgnore]
        public static bool Ready => instance.InternalReady;
        [XmlIgnore]
        bool InternalError
        {
            get => _error;
            set => _error.Value = value;
        }
        [XmlIgnore]
        public static bool Error => instance.InternalError;
        string InternalAdvice
        {
            get => _advice;
            set => _advice.Value = value;
        }
        public static string Advice => instance.InternalAdvice;
        #endregion
        #region IDispose pattern
        private bool disposedValue;

        /// <summary>
        /// This should never happen in production
        /// Use for duplication during testing
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Running is cleared first, and the Wait then blocks until the current pass
                    // and its sleep have finished.
                    if (pollingTask != null)
                    {
                        Running = false;
                        pollingTask.Wait();
                    }
                    // Releases every record for reuse after the loop has stopped, so the polling
                    // no longer includes them.
                    foreach(InstrumentRecord record in InstrumentRecords)
                    {
                        record.Used = false;
                    }
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Dispose the instrument database. 
        /// This will terminate and release all instruments
        /// and remove all instrument connections, stored in it.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
