/* 
 * LabBench.Configurator
 * 
 * Remove a device, or experiment from LabBench
 * 
 */
using CommandLine;
using LabBench.Core;
using LabBench.Instruments;
using LabBench.Storage;
using System;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Verb "remove". Each option carries the identifier of what to remove, and each is in its own
    /// option set. Operation picks the first option given and DoExecute dispatches on it.
    /// </summary>
    [Verb("remove", HelpText ="Remove a device, experiment, user, or repository from the system")]
    public class RemoveAction : LabBenchAction
    {
        #region Option properties
        [Option('d', "device", SetName = "device", HelpText = "Type of device to remove from the system", Default =null)]
        public string Device { get; set; }

        [Option('e', "experiment", SetName = "experiment", HelpText = "ID of the experiment to remove from the system", Default = null)]
        public string ExperimentID { get; set; }

        [Option('u', "user", SetName = "user", HelpText = "Username of the user to remove fron the system", Default = null)]
        public string User { get; set; }

        [Option('r', "repository", SetName = "repository", HelpText = "The ID of the protocol repository to remove from the system", Default = null)]
        public string Repository { get; set; }

        #endregion

        #region Private methods

        /// <summary>
        /// The record is fetched before removal so that its Identity is still available for
        /// deleting the license afterwards. An unknown device prints "not found" and still returns
        /// 0. If license removal throws, the device is already gone and 1 is returned.
        /// </summary>
        private int RemoveDevice()
        {
            if (InstrumentDB.Exists(Device))
            {
                try
                {
                    InstrumentRecord record = InstrumentDB.Get(Device);
                    InstrumentDB.Remove(Device);
                    Console.WriteLine("Device [ {0} ] removed.", Device);

                    // Remove the license for the device
                    LocalStorage.LicenseProvider.Remove(record.Identity);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error removing device [ {0} ]: {1}", Device, e.Message);
                    return 1;
                }
            }
            else
            {
                Console.WriteLine("Device [ {0} ] not found!", Device);
            }

            return 0;
        }

        /// <summary>
        /// The experiment is loaded and converted before the access check, so a load or conversion
        /// failure ends in the catch with code 1 before anything is deleted. The removal order is:
        /// data, instrument map, GUI state, then user grants. A failure part way leaves the earlier
        /// steps done and skips the later ones.
        /// </summary>
        private int RemoveExperiment(IUserRecord user)
        {
            int returnValue = 0;

            if (StorageDB.Experiments.Exists(ExperimentID))
            {
                try
                {
                    IExperimentRecord record = StorageDB.Experiments.GetRecord(ExperimentID);
                    Experiment experiment = StorageDB.Experiments.GetExperiment(record).ToObject<Experiment>();

                    if (user != null)
                    {
                        if (user.UserType == UserType.Operator)
                        {
                            if (!user.Access(ExperimentID))
                                throw new InvalidOperationException("You do not have access to the experiment you are trying to remove");
                        }
                    }

                    Console.Write("Removing experiment [ " + ExperimentID + " ] and all its data ... ");
                    StorageDB.Experiments.Remove(ExperimentID);
                    Console.WriteLine("completed!");

                    Console.Write("Removing insturment map ... ");
                    LocalStorage.RemoveInstrumentMap(ExperimentID);
                    Console.WriteLine("completed!");

                    Console.Write("Removing user interface state ... ");
                    LocalStorage.RemoveGuiState(ExperimentID);
                    Console.WriteLine("completed!");

                    // Only accounts that currently have access to the experiment are changed, and
                    // each one is printed by name.
                    if (AccessControl.Enabled)
                    {
                        Console.WriteLine("Removing experiment [ " + ExperimentID + " ] from all users that has access:");
                        foreach (var account in StorageDB.Users.Users)
                        {

                            if (account.Access(ExperimentID))
                            {
                                account.RemoveExperiment(ExperimentID);
                                Console.WriteLine("   " + account.Name);
                            }
                        }
                        Console.WriteLine("   completed!");
                    }
                }
                catch(Exception e)
                {
                        Console.WriteLine("Failed to remove experiment:");
                        Console.WriteLine(e.Message);
                        returnValue = 1;
                }

            }
            else
            {
                Console.WriteLine("Experiment [ {0} ] does not exists", ExperimentID);
                returnValue = 1;
            }

            return returnValue;
        }

        /// <summary>
        /// With a signed-in user, removing one's own account is refused first and
        /// non-administrators second, so a non-administrator targeting themselves sees the
        /// self-removal message. A null user skips both checks. These exceptions are not caught
        /// here, while a disabled access control still returns 0.
        /// </summary>
        public int RemoveUser(IUserRecord user)
        {
            if (AccessControl.Enabled)
            {
                IUserRecord toBeRemoved = AccessControl.GetUserRecord(User);

                if (user != null)
                {
                    if (toBeRemoved.Name == user.Name)
                        throw new InvalidOperationException("You cannot remove your own account");
                    if (user.UserType != UserType.Administrator)
                        throw new InvalidOperationException("Only administrators can remove users from the system");
                }

                StorageDB.Users.Remove(User);
                Console.WriteLine();
                Console.WriteLine("User [ " + User + " ] removed from the system");
            }
            else
            {
                Console.WriteLine("Access control not enabled for this installation of LabBench");
            }

            return 0;
        }

        /// <summary>
        /// The progress text is written without a newline so that "done!" or "failed!" completes
        /// the line. Any exception from LocalStorage.RemoveRepository yields 1.
        /// </summary>
        public int RemoveRepository()
        {
            int returnValue = 0;

            try
            {
                Console.Write("Removing repository [ " + Repository + " ] ... ");
                LocalStorage.RemoveRepository(Repository);
                Console.WriteLine("done!");

            }
            catch (Exception e)
            {
                Console.WriteLine("failed!");
                Console.WriteLine();
                Console.WriteLine("Error:");
                Console.WriteLine(e.Message);
                returnValue = 1;
            }

            return returnValue;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The options default to null, so only options actually given count. An empty string still
        /// counts as given. They are tested in the order Device, ExperimentID, User, Repository.
        /// </summary>
        public override ConfigOperation Operation
        {
            get
            {
                if (Device != null)
                    return ConfigOperation.RemoveDevices;
                else if (ExperimentID != null)
                    return ConfigOperation.RemoveExperiment;
                else if (User != null)
                    return ConfigOperation.RemoveUser;
                else if (Repository != null)
                    return ConfigOperation.RemoveRepository;
                else
                    return ConfigOperation.Invalid;
            }
        }

        /// <summary>
        /// Invalid, meaning no option was given, becomes an ArgumentException rather than an exit
        /// code.
        /// </summary>
        public override int DoExecute(IUserRecord record)
        {
            switch (Operation)
            {
                case ConfigOperation.RemoveDevices:
                    return RemoveDevice();
                case ConfigOperation.RemoveExperiment:
                    return RemoveExperiment(record);
                case ConfigOperation.RemoveUser:
                    return RemoveUser(record);
                case ConfigOperation.RemoveRepository:
                    return RemoveRepository();
                default:
                    throw new ArgumentException(string.Format("Invalid operation: {0}", Operation));

            }
        }

        #endregion

    }
}
