/* 
 * LabBench.Configurator
 * 
 * List all devices
 * 
 */
using CommandLine;
using LabBench.Instruments;
using LabBench.Storage;
using LabBench.Storage.Licensing;
using LabBench.Storage.Repository;
using System;
using System.Collections.Generic;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Verb "list". The four flags sit in separate option sets, which the command-line parser
    /// treats as mutually exclusive. Operation turns the chosen flag into the listing that
    /// DoExecute dispatches to.
    /// </summary>
    [Verb("list", HelpText = "List devices, experiments, users, or repositorys to the system")]
    public class ListAction : LabBenchAction
    {
        [Option('d', "device", SetName = "device", HelpText = "List installed devices", Default = false)]
        public bool Device { get; set; }

        [Option('e', "experiment", SetName = "experiment", HelpText = "List installed experiment or experiments (ID not specified)", Default = false)]
        public bool Experiment { get; set; }

        [Option('u', "user", SetName = "user", HelpText = "List users", Default = false)]
        public bool User { get; set; }

        [Option('r', "repository", SetName = "repository", HelpText = "List content of repository or repositories (ID not specified)", Default = false)]
        public bool Repository { get; set; }

        /// <summary>
        /// Defaults to the empty string, so the IsNullOrEmpty checks treat an absent ID as "list
        /// everything".
        /// </summary>
        [Value(0, HelpText ="ID of the experiment, user or repository", MetaName = "ID", Default ="")]
        public string ID { get; set; }


        /// <summary>
        /// Converts a Windows file time to year-month-day. There is no zero check here; the Valid
        /// branch of LicenseStatus calls it only when ExpirationTime &gt; 0.
        /// </summary>
        private string GetDate(long time)
        {
            var expirationDate = DateTime.FromFileTimeUtc(time);
            return string.Format("{0}-{1:D2}-{2:D2}", expirationDate.Year, expirationDate.Month, expirationDate.Day);
        }


        /// <summary>
        /// Reports on the locally installed license. The signature is checked first, then expiry
        /// against local DateTime.Now, then whether an expiration exists. For example, a verified,
        /// unexpired license with ExpirationTime 0 yields "Valid" with no date.
        /// </summary>
        private string LicenseStatus(string identity)
        {
            if (LocalStorage.LicenseProvider.TryRetrieve(identity, out License license))
            {
                if (!license.Verify(KeyStore.PublicKey))
                    return "Invalid license";
                if (license.IsExpired(DateTime.Now))
                    return "Expired (" + GetDate(license.ExpirationTime) + ")";

                if (license.ExpirationTime > 0)
                {
                    return "Valid (" + GetDate(license.ExpirationTime) + ")";
                }
                else
                {
                    return "Valid";
                }

            }
            return "No license";
        }

        /// <summary>
        /// Each row is first written with Write and a "Testing" placeholder while the connection is
        /// verified. The cursor is then moved back to column 0, and WriteLine overwrites that
        /// placeholder row with the result.
        /// </summary>
        private int ListDevices()
        {
            var instruments = InstrumentDB.Instruments;
            // Columns are left-aligned and padded to 15, 15, 15 and 30 characters; the license
            // column is unpadded. The headers use the same format so the columns line up.
            string format = "{0, -15} {1,-15} {2, -15} {3, -30} {4}";

            Console.WriteLine("Installed instruments:");
            Console.WriteLine();
            Console.WriteLine(format, "DEVICE ID", "CONNECTION", "STATE", "INFORMATION", "LICENSE");

            foreach (var record in instruments)
            {
                Console.Write(format, record.ID, "Testing", "", "", "");
               if (record.Instrument.Connection.Verify(out string information, out string hardwareID))
                {
                    Console.SetCursorPosition(0, Console.CursorTop);
                    Console.WriteLine(format, record.ID, record.Connection, "Ready", information, LicenseStatus(record.Identity));
                }
                else
                {
                    Console.SetCursorPosition(0, Console.CursorTop);
                    Console.WriteLine(format, record.ID, record.Connection, "Not ready", "N/A", LicenseStatus(record.Identity));
                }
            }

            return 0;
        }

        /// <summary>
        /// True when every session is completed, including an empty list. An experiment whose
        /// Sessions is non-null but empty therefore shows "COMPLETED" with 0 sessions.
        /// </summary>
        private bool IsCompleted(IList<ISessionRecord> records)
        {
            bool completed = true;
            foreach (var record in records)
            {
                if (!record.Completed)
                {
                    completed = false;
                }
            }

            return completed;
        }

        private int ListAllExperiment()
        {
            var format = " {0,-20} {1, -40} {2,-9} {3}";

            Console.WriteLine("INSTALLED EXPERIMENTS");
            Console.WriteLine();
            Console.WriteLine(format, "ID", "NAME", "SESSIONS", "STATE");

            var experiments = StorageDB.Experiments.Experiments;
            foreach (var record in experiments)
            {
                var sessions = StorageDB.GetSessionStorage(record).Sessions;
                // A null session list is shown as 0 sessions with "NO SESSIONS FOUND", separately
                // from an empty list.
                if (sessions != null)
                {
                    Console.WriteLine(format, record.ID, record.Name, sessions.Count, IsCompleted(sessions) ? "COMPLETED" : "INCOMPLETE");
                }
                else
                {
                    Console.WriteLine(format, record.ID, record.Name, 0, "NO SESSIONS FOUND");
                }
            }

            return 0;
        }

        /// <summary>
        /// Used when -e is given together with an ID. Prints each session's Name, Number and
        /// completion state; an unknown experiment prints an error and returns 1.
        /// </summary>
        private int ListSessions()
        {
            int returnValue = 0;

            if (StorageDB.Experiments.Exists(ID))
            {
                var format = "{0, -20} {1, -8} {2}";
                var experiment = StorageDB.Experiments.GetRecord(ID);
                var sessionStorage = StorageDB.GetSessionStorage(experiment);

                Console.WriteLine("SESSIONS FOR EXPERIMENT [ {0} ]", ID);
                Console.WriteLine();
                Console.WriteLine(format, "SESSION ID", "NUMBER", "STATE");
                foreach (var session in sessionStorage.Sessions)
                {
                    Console.WriteLine(format, session.Name, session.Number, session.Completed ? "COMPLETED" : "INCOMPLETE");
                }
            }
            else
            {
                Console.WriteLine(" Error: Experiment [ {0} ] not found in the system.", ID);
                returnValue = 1;
            }

            return returnValue;
        }

        private int ListExperiment()
        {
            if (string.IsNullOrEmpty(ID))
            {
                return ListAllExperiment();
            }
            else
            {
                return ListSessions();
            }
        }

        /// <summary>
        /// Returns 0 in every branch. Without an ID, lists all accounts; with one, shows that
        /// account's details via AccessControl.GetUserRecord. When access control is disabled, only
        /// a notice is printed.
        /// </summary>
        public int ListUsers()
        {
            var users = StorageDB.Users;

            if (AccessControl.Enabled)
            {
                if (string.IsNullOrEmpty(ID))
                {
                    var format = "{0,-10}{1,-20}{2}";
                    Console.WriteLine("List of user accounts:");
                    Console.WriteLine();
                    Console.WriteLine(format, "USERNAME", "ACCESS", "PASSWORD");
                    foreach (var item in users.Users)
                    {
                        Console.WriteLine(format, item.Name, item.UserType.ToString(), item.PasswordProtected ? "Enabled" : "Disabled");
                    }
                }
                else
                {
                    var user = AccessControl.GetUserRecord(ID);
                    string passwordEnabled = user.PasswordProtected ? "Enabled" : "Disabled";

                    Console.WriteLine("ACCOUNT INFORMATION");
                    Console.WriteLine("  Username : " + user.Name);
                    Console.WriteLine("  Password : " + passwordEnabled);
                    Console.WriteLine(string.Format("  Access   : {0}", user.UserType));

                    Console.WriteLine();
                    Console.WriteLine("  EXPERIMENTS");
                    // The experiments the user has been granted are printed one per line, or
                    // "None." when there are none.
                    if (user.Experiments.Count > 0)
                    {
                        foreach (var experiment in user.Experiments)
                        {
                            Console.WriteLine("      " + experiment);
                        }
                    }
                    else
                    {
                        Console.WriteLine("      None.");
                    }
                }
            }
            else
            {
                Console.WriteLine("Access control not enabled for this installation of LabBench");
            }
            return 0;
        }

        /// <summary>
        /// Without an ID, lists every repository in LocalStorage. With an ID, loads that
        /// repository's instance and lists its protocols; any exception while loading or listing
        /// prints the message and stack trace and returns 1.
        /// </summary>
        public int ListRepository()
        {
            if (string.IsNullOrEmpty(ID))
            {
                var format = " {0,-30} {1}";
                Console.WriteLine("INSTALLED REPOSITORIES");
                Console.WriteLine();
                Console.WriteLine(format, "ID", "LOCATION");

                foreach (var record in LocalStorage.Repositories)
                {
                    Console.WriteLine(format, record.ID, record.Location);
                }
            }
            else
            {
                var format = " {0,-20} {1, -40} {2, -40}";

                Console.WriteLine("PROTOCOLS IN REPOSITORY [ " + ID + " ]");
                Console.WriteLine();

                try
                {
                    RepositoryRecord repositoryRecord = LocalStorage.GetRepository(ID);
                    ProtocolRepository repository = repositoryRecord.Instance;

                    Console.WriteLine(format, "ID", "CATEGORY", "NAME");
                    foreach (var item in repository.Protocols)
                    {
                        Console.WriteLine(format, item.ID, item.Category, item.Name);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error:");
                    Console.WriteLine(e.Message);
                    Console.WriteLine();
                    Console.WriteLine("Stack trace:");
                    Console.WriteLine(e.StackTrace);
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// The flags are tested in a fixed order (Device, Experiment, User, Repository) and the
        /// first one set wins. With none set the result is Invalid, which DoExecute turns into an
        /// ArgumentException.
        /// </summary>
        public override ConfigOperation Operation
        {
            get
            {
                if (Device)
                    return ConfigOperation.ListDevices;
                if (Experiment)
                    return ConfigOperation.ListExperiment;
                if (User)
                    return ConfigOperation.ListUser;
                if (Repository)
                    return ConfigOperation.ListRepository;
                else
                    return ConfigOperation.Invalid;
            }
        }

        public override int DoExecute(IUserRecord record)
        {
            switch (Operation)
            {
                case ConfigOperation.ListDevices:
                    return ListDevices();
                case ConfigOperation.ListExperiment:
                    return ListExperiment();
                case ConfigOperation.ListUser:
                    return ListUsers();
                case ConfigOperation.ListRepository:
                    return ListRepository();
                default:
                    throw new ArgumentException(string.Format("Invalid operation: {0}", Operation));
            }
        }
    }
}
