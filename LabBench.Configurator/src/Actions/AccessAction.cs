/*
 * Grants or revokes one user's access to one experiment. The parser fills the Add or Remove flag,
 * the experiment ID and the username. Operation turns the flags into a ConfigOperation. DoExecute
 * receives the caller's record, applies the permission rules and then calls AddExperiment or
 * RemoveExperiment on the subject's record. It returns 0 on success and 1 when access control is
 * off or no flag was given, while a permission failure throws.
 */
using LabBench.Storage;
using System;
using System.Linq;

using CommandLine;

namespace LabBench.Configurator.Actions
{
    [Verb("access", HelpText = "manage access to experiments")]
    public class AccessAction : LabBenchAction
    {
        /// <summary>
        /// Add and Remove are in different SetNames, so the parser rejects giving both; giving
        /// neither leaves Operation as Invalid.
        /// </summary>
        [Option('a', "add", SetName = "add", Default = false, HelpText = "Add an user to an experiment")]
        public bool Add { get; set; }

        [Option('r', "remove", SetName = "remove", Default = false, HelpText = "Remove an user from an experiment")]
        public bool Remove { get; set; }

        [Option('i', "id", Required = true, HelpText = "Experiment ID")]
        public string ExperimentID { get; set; }

        [Value(0, Required = true, Default = null, MetaName = "Username", HelpText = "Username of the user to add or remove from an experiment")]
        public string UserID { get; set; }

        /// <summary>
        /// Add is tested first, so AddAccess wins whenever the Add flag is set.
        /// </summary>
        public override ConfigOperation Operation
        {
            get
            {
                if (Add)
                    return ConfigOperation.AddAccess;

                if (Remove)
                    return ConfigOperation.RemoveAccess;

                return ConfigOperation.Invalid;
            }
        }

        public override int DoExecute(IUserRecord record)
        {
            // The subject is looked up and the experiment validated before any permission check,
            // so both calls run for every caller, administrators included.
            if (AccessControl.Enabled)
            {
                // retrieve the requested user
                var subject = AccessControl.GetUserRecord(UserID);

                // validate
                ValidateExperiment(ExperimentID);

                // administrators can always manage access to experiments
                if (record.UserType != UserType.Administrator)
                {
                    // A non-administrator passes only as an Investigator who already has access to
                    // this experiment and who is not the subject. For example, an Investigator
                    // without access gets the second exception, even when adding someone else.
                    if (record.UserType != UserType.Investigator)
                        throw new InvalidOperationException("Only Administrators, or Investigators can manage access to experiments");

                    if (!record.Access(ExperimentID))
                        throw new InvalidOperationException("As an Investigator you can only manage experiment for which you have access");

                    if (subject.Name == record.Name)
                        throw new InvalidOperationException("As an Investigator you cannot manage your own access, please ask an Administrator to add or remove you from experiments");
                }

                switch (Operation)
                {
                    case ConfigOperation.AddAccess:
                        subject.AddExperiment(ExperimentID);

                        Console.WriteLine(string.Format("User [ {0} ] added as an [ {1} ] to experiment [ {2} ]", subject.Name, subject.UserType, ExperimentID));
                        break;
                    case ConfigOperation.RemoveAccess:
                        subject.RemoveExperiment(ExperimentID);

                        Console.WriteLine("User [ " + subject.Name + " ] removed from experiment [ " + ExperimentID + " ]");
                        break;
                    // With neither flag set, this returns 1 without printing anything, after the
                    // lookup and validation above have already run.
                    default:
                        return 1;
                }

                return 0;
            }
            else
            {
                Console.WriteLine("Access contorl is not enabled");
                return 1;
            }
        }
    }
}
