/*
 * Runs the "verify" command-line verb: the ID goes to ValidateExperiment, the stored record is
 * loaded into an Experiment, and ValidateInstalledExperiment produces the issues, which are
 * printed one per table row. The return value reports whether any issue was found, while the
 * printed conclusion depends only on whether some issue has Error severity.
 */
using CommandLine;
using LabBench.Core;
using LabBench.Interface.Validation;
using LabBench.Storage;
using System;
using System.Linq;

namespace LabBench.Configurator.Actions
{
    [Verb("verify", HelpText = "Verify the experimental setup and protocol of an installed experiment")]
    public class VerifyAction: LabBenchAction
    {
        [Value(0, MetaName = "experiment-id", Required = true, HelpText = "The ID of the experiment to verify")]
        public string ID { get; set; }


        override public ConfigOperation Operation
        {
            get { return ConfigOperation.VerifyExperiment; }
        }

        public override int DoExecute(IUserRecord user)
        {

            int result = 0;
            // Columns are left-aligned and padded to 4, 8 and 12 characters, with the message last
            // and unpadded; the header below uses the same format so the rows line up under it.
            string format = " {0,-4} {1,-8} {2,-12} {3}";


            ValidateExperiment(ID);
            IExperimentRecord record = StorageDB.Experiments.GetRecord(ID);

            System.Console.Write($"Loading experiment ... ");
            Experiment experiment = Experiment.Load(record);
            System.Console.WriteLine("completed");

            System.Console.Write($"Analysing experiment ... ");
            ValidationResultCollection results = experiment.ValidateInstalledExperiment();
            System.Console.WriteLine("completed");
            System.Console.WriteLine();

            System.Console.WriteLine(format, "#", "CODE", "SEVERITY", "ISSUE");
            if (!results.Empty)
            {
                int cnt = 1;
                bool executable = true;
                foreach (ValidationResult issue in results)
                {
                    System.Console.WriteLine(format, cnt, issue.ErrorCode, $"{issue.Severity}", issue.Message);
                    cnt++;

                    // Only Error severity marks the experiment as not runnable; issues of other
                    // severities are listed but leave executable true.
                    if (issue.Severity == ResultSeverity.Error)
                    {
                        executable = false;
                    }
                }

                System.Console.WriteLine();
                System.Console.WriteLine(executable ? "Conclusion: experiment can be run." : "Conclusion: experiment has errors that prevents it from being run.");

                // Any non-empty result returns 1, even when no issue is an error; 0 means no
                // issues at all.
                result = 1;
            }
            else
            {
                System.Console.WriteLine(" No issues found.");
            }

            return result;
        }
    }
}
