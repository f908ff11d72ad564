using LabBench.Instruments;
using LabBench.Storage;
using System;
using System.IO;

namespace LabBench.Configurator
{
    /// <summary>
    /// Base of the verbs that work on an existing storage: Execute connects the storage, creates
    /// the instrument database, finds the user and runs DoExecute.
    /// </summary>
    public abstract class LabBenchAction : ILabBenchAction
    {
        public abstract ConfigOperation Operation { get; }

        /// <summary>
        /// The record is null while access control is off or no account exists.
        /// </summary>
        public abstract int DoExecute(IUserRecord record);

        /// <summary>
        /// The storage must have been set up with the storage verb. An exception ends the verb with
        /// its message and the exit code 1; the storage and the instrument database are disposed
        /// either way.
        /// </summary>
        public int Execute()
        {
            try
            {
                using (LocalStorage.CreateStorage())
                {
                    StorageDB.Connect(false);

                    using (InstrumentDB.Create())
                    {
                        return DoExecute(AccessControl.Login());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine();
                Console.WriteLine("Error: " + ex.GetBaseException().Message);
                return 1;
            }
        }

        /// <summary>
        /// "survey" and "survey.expx" both name the file survey.expx.
        /// </summary>
        protected static string GetExperimentFileName(string name) =>
            name.EndsWith(".expx", StringComparison.OrdinalIgnoreCase) ? name : name + ".expx";

        /// <summary>
        /// The experiment ID is the file name without folder and extension.
        /// </summary>
        protected static string SanitizeExperimentName(string name) =>
            Path.GetFileNameWithoutExtension(GetExperimentFileName(name));

        /// <summary>
        /// Throws unless the experiment is installed.
        /// </summary>
        protected static void ValidateExperiment(string id)
        {
            if (!StorageDB.Experiments.Exists(id))
                throw new ArgumentException("Experiment [ " + id + " ] does not exists");
        }

        protected static UserType ParseUserType(int value)
        {
            if (!Enum.IsDefined(typeof(UserType), value))
                throw new ArgumentException("Invalid type of user [ " + value + " ] (0: Operator, 1: Investigator, or 2: Administrator)");

            return (UserType)value;
        }
    }
}
