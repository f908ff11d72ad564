/*
 * Loads an experiment description from an XML file or from the experiment database and ties it to
 * its protocol, its instrument setup and its post-run export actions. It also validates and
 * initialises the experiment and exports the collected logs and data. The protocol is fetched
 * lazily: from StorageDB when the experiment is installed there, otherwise from local storage by
 * ProtocolID. Initialize(Session) readies the setup, then the protocol, then the shared
 * TestContext. ValidateUninstalledExperiment builds a default map by matching setup devices
 * against the instrument database, while ValidateInstalledExperiment checks against the installed
 * experiment by ID. ExportLogs and GetData walk every stored session of the record.
 */
using LabBench.Core.Actions;
using LabBench.Core.Setup;
using LabBench.Export;
using LabBench.Instruments;
using LabBench.Interface;
using LabBench.Interface.Validation;
using LabBench.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace LabBench.Core {

    [XmlRoot("experiment")]
    public class Experiment {

        [XmlArray("post-actions"), XmlArrayItem("export-to-csv", typeof(CSVAction))]
        public List<ExperimentAction> Actions { get; } = new List<ExperimentAction>();

        [XmlAttribute("protocol")]
        public string ProtocolID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("subject-validator")]
        public TextValidator SubjectValidator { get; set; }
        [XmlElement("experimental-setup")]
        public ExperimentalSetup Setup { get; set; }
        [XmlIgnore]
        public IExperimentRecord ExperimentalRecord { get; set; }
        /// <summary>
        /// For ID "exp1" this gives "protocol@exp1".
        /// </summary>
        [XmlIgnore]
        public string LocalProtocolID { get => "protocol@" + ID; }

        private Protocol _protocol;
        [XmlIgnore]
        public Protocol Protocol {
            get {
                // Loaded once and cached. The installed branch reads ExperimentalRecord, so that
                // property must be set before the first access.
                if (_protocol == null) {
                    _protocol = (StorageDB.Experiments.Exists(ID)) ? StorageDB.Experiments.GetProtocol(ExperimentalRecord).ToObject<Protocol>() : LocalStorage.RetrieveProtocol(ProtocolID).ToObject<Protocol>();
                }
                return _protocol;
            }
        }

        public InstrumentMap CreateDefaultInstrumentMap() {
            if (Setup == null) throw new ArgumentNullException(nameof(Setup));
            if (Setup.Devices == null) throw new ArgumentNullException(nameof(Setup.Devices));

            var retValue = new InstrumentMap();
            // Devices are grouped by instrument type, and within each group the n-th device is
            // paired with the n-th installed instrument of that type in InstrumentDB order. For
            // example, two setup devices of type X with instruments A, B and C installed map to A
            // and B, leaving C unused. Only one installed X would throw.
            var setupByType = Setup.Devices.GroupBy(instrument => instrument.InstrumentType);
            foreach (var devGroup in setupByType) {
                var instruments = InstrumentDB.Instruments.Where(instrument => instrument.EquipmentType == devGroup.Key).ToList();
                if (instruments.Count < devGroup.Count()) throw new InvalidOperationException($"There are {instruments.Count} of type {devGroup.Key}, which is less than the required {devGroup.Count()} required by the experiment for creating a default instrument map");
                var pairifiedDevGroup = devGroup.Select((Value, Index) => new Pair<DeviceSetup, int>(Value, Index));
                foreach (var device in pairifiedDevGroup) {
                    retValue.Map.Add(new InstrumentMap.Mapping { ID = device.Value.ID, Device = instruments[device.Index].ID });
                }
            }
            return retValue;
        }

        public static Experiment Load(string filename) {
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException(nameof(filename));
            return LocalStorage.LoadXML<Experiment>(filename, false);
        }

        public static Experiment Load(IExperimentRecord record) {
            if (record == null) throw new ArgumentNullException(nameof(record));
            var storage = StorageDB.Experiments;
            var xml = storage.GetExperiment(record);
            var retValue = xml.ToObject<Experiment>();
            // The record is attached so that later Protocol, ExportLogs and GetData calls can
            // reach the stored sessions.
            if (retValue != null) {
                retValue.ExperimentalRecord = record;
                return retValue;
            }
            throw new InvalidOperationException("No experiment found for [ ID = " + record.ID + " ]");
        }

        public void Initialize(Session session) {
            if (session == null) throw new ArgumentNullException(nameof(session));

            // Order matters: TestContext.Initialize throws if TestContext.Create has not run, and
            // it reads Protocol.SelectedLanguage.
            Setup.Initialize(ID);

            Protocol.Initialize(this,session);

            TestContext.Initialize(session.Name, Protocol.SelectedLanguage);
        }

        public void Initialize(InstrumentMap map) {
            if (map == null) throw new ArgumentNullException(nameof(map));
            Setup.Initialize(map);
        }

        public ValidationResultCollection ValidateUninstalledExperiment() {
            var retValue = new ValidationResultCollection();
            retValue.Enter("Experiment");
            // Any exception, such as CreateDefaultInstrumentMap finding too few instruments, is
            // turned into a single error entry instead of propagating. The remaining checks in
            // this block are then skipped.
            try {
                if (Setup == null) {
                    retValue.Error(ErrorGroup.ExperimentError, ExperimentError.NoExperimentalSetup, "No experimental setup has been defined");
                } else {
                    // Tests are checked against the setup only when the setup itself validated,
                    // while actions and the protocol are validated regardless.
                    if (Setup.ValidateUninstalledSetup(retValue, CreateDefaultInstrumentMap())) {
                        if (Protocol.Tests != null) {
                            Protocol.Tests.ForEach(t => t.ValidateExperimentalSetup(retValue, Setup));
                        }
                    }
                }

                if (Actions != null) {
                    Actions.ForEach(a => a.Validate(retValue));
                }

                //validate protocol
                Protocol.Validate(retValue);
            } catch (Exception ex) {
                retValue.Error(ErrorGroup.ExperimentError, ExperimentError.Exception, ex.Message);
            }
            retValue.Leave();
            return retValue;
        }

        public ValidationResultCollection ValidateInstalledExperiment() {
            var retValue = new ValidationResultCollection();
            retValue.Enter("Experiment");
            // Unlike the uninstalled variant there is no try/catch, so exceptions from setup,
            // action or protocol validation reach the caller.
            if (Setup == null) {
                retValue.Error(ErrorGroup.ExperimentError, ExperimentError.NoExperimentalSetup, "No experimental setup has been defined");
            } else {
                //validate setup
                if (Setup.ValidateInstalledSetup(retValue, ID)) {
                    if (Protocol.Tests != null) {
                        Protocol.Tests.ForEach(t => t.ValidateExperimentalSetup(retValue, Setup));
                    }
                }
            }

            if (Actions != null) {
                Actions.ForEach(a => a.Validate(retValue));
            }

            //validate protocol
            Protocol.Validate(retValue);
            retValue.Leave();
            return retValue;
        }

        public bool ExportLogs() {
            bool retValue = false;
            // This call sits outside the try block, so an exception from it reaches the caller
            // rather than the log.
            var records = StorageDB.GetSessionStorage(ExperimentalRecord);
            try {
                if (records != null) {
                    // The file name is a relative path, so the file lands in the current working
                    // directory, named after the record ID.
                    var filename = ExperimentalRecord.ID + ".md";
                    StringBuilder txt = new StringBuilder();
                    txt.AppendLine("# LOG EXPORT: " + ExperimentalRecord.Name);
                    txt.AppendLine();
                    foreach (var record in records.Sessions) {
                        var entries = StorageDB.GetLog(record).GetEntries();
                        txt.AppendLine("## SESSION LOG [ Name: " + record.Name + " ]");
                        txt.AppendLine();
                        if (entries.Count > 0) {
                            foreach (var entry in entries) {
                                txt.AppendLine($"### {entry.Time} [ {entry.Level} ]");
                                txt.AppendLine("```");
                                txt.AppendLine(entry.Message);
                                txt.AppendLine("```");
                            }
                        } else {
                            txt.AppendLine("No entries");
                        }
                        txt.AppendLine();
                        txt.AppendLine();
                    }
                    File.WriteAllText(filename, txt.ToString());
                }
                // True is also returned when no session storage exists and no file is written.
                // False is returned only when reading logs or writing the file throws.
                retValue = true;
            } catch (Exception ex) {
                Log.Error(ex.Message);
            }
            return retValue;
        }

        public DataStruct GetData() {
            DataStruct retValue = null;
            try {
                var records = StorageDB.GetSessionStorage(ExperimentalRecord);
                if (records != null) {
                    var sessionValid = new List<DataObject>();
                    var sessionID = new List<DataObject>();
                    var sessionCompleted = new List<DataObject>();
                    var sessionData = new List<DataObject>();
                    // Each session record adds one element to each of the four arrays, so index i
                    // refers to the same session in valid, id, completed and data.
                    foreach (var record in records.Sessions) {
                        var session = Session.Load(record, Protocol);
                        if (session != null) {
                            sessionValid.Add(new DataBoolean("valid", true));
                            sessionID.Add(new DataString("name", session.Name));
                            sessionCompleted.Add(new DataBoolean("completed", session.Completed));
                            sessionData.Add(session.GetData());
                        } else {
                            sessionValid.Add(new DataBoolean("valid", false));
                            sessionID.Add(new DataString("name", record.Name));
                            sessionCompleted.Add(new DataBoolean("completed", false));
                            sessionData.Add(new DataString("data","none"));
                        }
                    }
                    retValue = new DataStruct("data", new List<DataObject> { new DataArray("valid", sessionValid), new DataArray("id", sessionID), new DataArray("completed", sessionCompleted), new DataArray("data", sessionData) });
                }
            } catch (Exception ex) {
                Log.Error(ex.Message);
                Console.WriteLine(ex.Message);
            }
            // Null when there is no session storage or when an exception was logged.
            return retValue;
        }
    }
}
