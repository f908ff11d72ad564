/*
 * Adds a device type's instruments, an experiment, a user or a protocol repository. Operation
 * picks the first non-null option among Device, Experiment, User and Repository, and DoExecute
 * calls the matching method. Device adding verifies each unused connection, installs its license
 * and records the instrument. Experiment adding reads and validates the definition file, fetches
 * the protocol and its assets, stores a default instrument map and the database entry, and links
 * an Investigator owner. User adding needs access control and a password prompt. Repository adding
 * turns any error into exit code 1.
 */
using LabBench.Core;
using LabBench.Core.Setup;
using LabBench.Interface;
using LabBench.Instruments;
using LabBench.Interface.Validation;
using LabBench.Configurator.Utility;
using LabBench.Storage;
using LabBench.Storage.Licensing;
using LabBench.Storage.Repository;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using CommandLine;
using System.Xml.Serialization;

namespace LabBench.Configurator.Actions
{
    [Verb("add", HelpText = "Add a device, experiment, user, or repository to the system")]
    public class AddAction : LabBenchAction
    {
        /// <summary>
        /// Each target option has its own SetName, so the parser allows only one of -d, -e, -u and
        /// -r per call.
        /// </summary>
        [Option('d', "device", SetName = "device", HelpText = "Type of device to add to the system", Default = null)]
        public string Device { get; set; }

        [Option('e', "experiment", SetName = "experiment", HelpText = "ID of the experiment to the system", Default = null)]
        public string Experiment { get; set; }

        /// <summary>
        /// The overwrite flag shares the "experiment" set, so it can only be combined with -e.
        /// </summary>
        [Option('o', "overwrite", Required = false, Default = false, SetName = "experiment", HelpText = "Overwrite the experiment if it exists")]
        public bool OverwriteExperiment { get; set; }

        [Option('u', "user", SetName = "user", HelpText = "Username of the user to add to the system", Default = null)]
        public string User { get; set; }

        /// <summary>
        /// The number is converted by ParseUserType in AddUser before any access-control check
        /// runs.
        /// </summary>
        [Option('t', "type", Required = false, Default = 0, SetName = "user", HelpText = "Type of user (0: Operator, 1: Investigator, or 2: Administrator)")]
        public int UserTypeValue { get; set; }

        [Option('r', "repository", SetName = "repository", HelpText = "Location of the protocol repository to add the system", Default = null)]
        public string Repository { get; set; }



        /// <summary>
        /// Shown when the device name does not parse as an InstrumentType, or when no factory
        /// exists for it.
        /// </summary>
        private void DisplayDeviceTypes()
        {
            Console.WriteLine("Please specify a device type:");
            foreach (var val in ConnectionManager.GetInstruments())
                Console.WriteLine(string.Format("   {0}", val));
        }


        /// <summary>
        /// Looks for the license on disk first and falls back to a download. Source records which
        /// path was tried ("Local" or "Online", else "N/A") and fills the LICENSE column. The
        /// result is Install's own return value, so a found license that fails to install still
        /// reports its source.
        /// </summary>
        private bool InstallLicense(string identity, out string source)
        {
            var licenseProvider = LocalStorage.LicenseProvider;
            source = "N/A";

            // try to load from disk
            if (LicenseProvider.TryLoad(identity, out License license))
            {
                source = "Local";
                return licenseProvider.Install(license);
            }
            else if (licenseProvider.TryDownload(identity, out License license2))
            {
                source = "Online";
                return licenseProvider.Install(license2);
            }
            return false;
        }

        private int AddDevice()
        {
            // The parse ignores case, so "algometry" and "Algometry" both select the same
            // InstrumentType.
            if (Enum.TryParse(Device, true, out InstrumentType type))
            {
                // Five left-aligned columns; the header and every row use this same string, so the
                // columns line up.
                var fmtStr = "{0, -15} {1,-15} {2, -15} {3, -10} {4}";

                // writing header
                Console.WriteLine("Installing devices of type [ {0} ]", Device);
                Console.WriteLine();
                Console.WriteLine(fmtStr, "CONNECTION", "STATE", "DEVICE ID", "LICENSE", "INFORMATION");

                var factory = ConnectionManager.GetFactory(type);

                if(factory != null)
                {
                    // Connections already used by an instrument of this type are dropped. Where is
                    // lazy, so IsUsed is evaluated during the loop and also sees the instruments
                    // added earlier in it.
                    var possibleConnections = factory.GetPossibleConnections()
                            .Where(c => !InstrumentDB.IsUsed(type, c.Value));

                    foreach (var connection in possibleConnections)
                    {
                        // Verify reports whether a device answers on the connection and returns
                        // its information text and license identity; the identity is what
                        // InstallLicense looks up.
                        if (connection.Verify(out string info, out string license))
                        {
                            if (InstallLicense(license, out string source))
                            {
                                // license available
                                // create the instrument
                                var instrument = new InstrumentRecord(type, connection.Value, license);

                                InstrumentDB.Add(instrument);

                                Console.WriteLine(fmtStr, instrument.Connection, "Installed", instrument.ID, source, info);
                            }
                            else
                            {
                                // license missing
                                Console.WriteLine(fmtStr, connection.Value, "Failed", "", source, "Invalid license");
                            }

                        }
                        else
                        {
                            // no device at the connection
                            Console.WriteLine(fmtStr, connection.Value, "None", "N/A", "N/A", "N/A");
                        }
                    }
                }
                else
                {
                    // invalid device type
                    DisplayDeviceTypes();
                }
            }
            else
            {
                // invalid device type
                DisplayDeviceTypes();
            }

            return 0;
        }

        /// <summary>
        /// Return codes: 0 when added or when the deserialized ID already exists, 2 when the file
        /// cannot be deserialized, 3 when validation fails; an installed sanitized name (without
        /// -o) or a missing file throws.
        /// </summary>
        protected int AddExperiment(IUserRecord user)
        {
            var errorCode = 0;

            // The file path and the sanitized ID both come from the raw -e argument. The ID inside
            // the file may differ from them, which is why existence is checked here by name and
            // again below by the deserialized ID.
            var experimentPath = GetExperimentFileName(Experiment);
            var expId = SanitizeExperimentName(Experiment);

            // -o removes the installed experiment and its data before the file is added again
            if (OverwriteExperiment && File.Exists(experimentPath) && StorageDB.Experiments.Exists(expId))
                StorageDB.Experiments.Remove(expId);

            // experiment already exists
            if (StorageDB.Experiments.Exists(expId))
                throw new ArgumentException("Experiment [ " + expId + " ] is allready installed");

            if (!File.Exists(experimentPath))
                throw new InvalidOperationException("Experiment file [ " + experimentPath + " ] does not exists");

            // The raw XML is kept because it is stored unchanged in the database by
            // StorageDB.Experiments.Add.
            var xml = File.ReadAllText(experimentPath);

            // deserialize the experiment
            var experiment = xml.ToObject<Experiment>();

            // A null result from ToObject means the text did not deserialize as an Experiment,
            // which gives exit code 2.
            if (experiment != null)
            {
                // validate the experiment
                Console.Write("Checking experiment [ {0} ] for errors ... ", experimentPath);

                // This is the same validation the check command runs. Passed gates the install,
                // and any failure gives code 3.
                var expValidation = experiment.ValidateUninstalledExperiment();

                if (expValidation.Passed)
                {
                    Console.WriteLine("passed!");

                    var id = experiment.ID;

                    // experiment already exists
                    if (StorageDB.Experiments.Exists(id))
                    {
                        // The file's own ID is already installed. Only this message is printed,
                        // and the method still returns 0.
                        Console.WriteLine("Failed to add experiment [ " + id + " ] as it allready exists in the system");
                    }
                    else
                    {
                        // retrieves the assets to be installed with the experiment
                        Dictionary<string, string> assets = null;

                        Console.Write("Retriving protocol for experiment [ " + experiment.ProtocolID + " ] ... ");
                        // The protocol is fetched by ProtocolID before anything is written, so a
                        // failure here leaves the database and instrument map unchanged.
                        var protocol =  LocalStorage.RetrieveProtocol(experiment.ProtocolID);
                        Console.WriteLine("completed!");

                        // Assets stays null when the protocol declares none, and that null is
                        // passed on to Experiments.Add.
                        if (experiment.Protocol.Assets != null)
                        {
                            Console.Write("Retriving protocol assets for experiment [ " + experiment.ProtocolID + " ] ... ");
                            assets = experiment.Protocol.Assets.RetrieveAllAssets(experiment.ProtocolID);
                            Console.WriteLine("completed!");
                        }

                        Console.Write("Creating default instrument map ... ");
                        // The default instrument map is stored under the experiment ID before the
                        // database entry is added.
                        LocalStorage.SetInstrumentMap(experiment.ID, experiment.CreateDefaultInstrumentMap().ToXml());
                        Console.WriteLine("completed!");

                        // add all experiment data to the database
                        Console.Write("Adding protocol [ " + experiment.ID + " ] ... ");
                        StorageDB.Experiments.Add(id, experiment.Name, xml, protocol, assets);
                        Console.WriteLine("completed!");

                        // add the experiment to the owner
                        if (user != null)
                        {
                            // Only an Investigator gets the new experiment on their own record;
                            // other user types and a null user are skipped.
                            if (user.UserType == UserType.Investigator)
                            {
                                Console.WriteLine("Adding user [ " + user.Name + " ] to the experiment ... ");
                                user.AddExperiment(experiment.ID);
                                Console.WriteLine("completed!");
                            }
                        }

                        Console.WriteLine();
                        Console.WriteLine("INSTRUMENT MAP:");
                        Console.WriteLine();
                        // Prints the instrument map derived from the experiment that was just
                        // added.
                        InstrumentViewer.Display(experiment);
                    }
                }
                else
                {
                    Console.WriteLine("failed!");
                    Console.WriteLine();
                    Console.WriteLine("Failed to add experiment as it contained errors.");
                    // The hint repeats the raw -e argument, so the same name resolves to the same
                    // file.
                    Console.WriteLine("   Please run: labexp check -e " + Experiment);
                    errorCode = 3;
                }
            }
            else
            {
                Console.WriteLine("Could not load experiment: {0}", experimentPath);

                errorCode = 2;
            }

            return errorCode;
        }

        /// <summary>
        /// The user is created only after TrySetPassword succeeds, so a failed prompt leaves no
        /// account behind. The type is set right after creation, and an empty password skips
        /// SetPassword.
        /// </summary>
        private void AddUser(string username, UserType userType)
        {
            // add the user to the system            
            var userStorage = StorageDB.Users;

            Console.WriteLine(string.Format("Adding [ {0} ] as an [ {1} ]", username, userType));


            // gets the password from the user
            if (AccessControl.TrySetPassword(out string password))
            {
                var user = userStorage.Add(username);
                user.SetType(userType);

                if (!string.IsNullOrEmpty(password))
                {
                    user.SetPassword(password);
                }

                Console.WriteLine();
                Console.WriteLine("User added!");
            }
            else
            {
                Console.WriteLine("To many attempts, aborting ...");
            }
        }

        /// <summary>
        /// The user type is parsed first. Then access control must be on, and a duplicate username
        /// throws before the password prompt.
        /// </summary>
        private int AddUser()
        {
            var type = ParseUserType(UserTypeValue);


            if (AccessControl.Enabled)
            {
                // the user already exists
                if (StorageDB.Users.Exists(User))
                    throw new InvalidOperationException("A user with username [ " + User + " ] allready exists in the system");

                AddUser(User, type);
            }
            else
            {
                throw new InvalidOperationException("Access control has not been enabled for this installation of LabBench");
            }

            return 0;
        }

        /// <summary>
        /// Any exception from AddRepository is caught; its message is printed and the method
        /// returns 1.
        /// </summary>
        private int AddRepository()
        {
            int errorCode = 0;

            try
            {

                Console.Write("Addinng repository at [ " + Repository + " ] to the system: ... ");
                var record = LocalStorage.AddRepository(Repository);

                Console.WriteLine("done!");
                Console.WriteLine();
                Console.WriteLine("   Repository [ " + record.ID + " ]");
            }
            catch (Exception ex)
            {
                Console.WriteLine("failed!");
                Console.WriteLine();
                Console.WriteLine("Error:");
                Console.WriteLine(ex.Message);
                errorCode = 1;
            }



            return errorCode;
        }


        /// <summary>
        /// The order sets priority, but the option sets normally leave only one of these non-null.
        /// </summary>
        public override ConfigOperation Operation
        {
            get
            {
                if (Device != null)
                    return ConfigOperation.AddDevices;

                if (Experiment != null)
                    return ConfigOperation.AddExperiment;

                if (User != null)
                    return ConfigOperation.AddUser;

                if (Repository != null)
                    return ConfigOperation.AddRepository;

                return ConfigOperation.Invalid;
            }
        }

        public override int DoExecute(IUserRecord record)
        {
            switch (Operation)
            {
                case ConfigOperation.AddDevices:
                    return AddDevice();
                case ConfigOperation.AddExperiment:
                    return AddExperiment(record);
                case ConfigOperation.AddUser:
                    return AddUser();
                case ConfigOperation.AddRepository:
                    return AddRepository();
                default:
                    // Reached when no target option was given, so Operation is Invalid.
                    throw new ArgumentException(string.Format("Invalid operation: {0}", Operation));
            }
        }
    }
}
