/* 
 * LabBench.Configurator
 * 
 * Edit the instrument map for an experiment
 * 
 */
using CommandLine;
using LabBench.Configurator.Utility;
using LabBench.Core;
using LabBench.Storage;
using System;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Verb "edit". Loads one experiment and hands it to InstrumentEditor; the editor's Run result
    /// becomes the process exit code.
    /// </summary>
    [Verb("edit", HelpText = "Edit the instruments used by an experiment")]
    public class EditInstrumentMapAction : LabBenchAction
    {
        [Value(0, HelpText = "The experiment for which to edit its instrument map", Required =true, MetaName = "experiment-id")]
        public string Value { get; set; }

        public override ConfigOperation Operation => ConfigOperation.EditInstrumentMap;

        public override int DoExecute(IUserRecord user)
        {
            var experiments = StorageDB.Experiments;

            // A missing experiment returns 1 before any access check is made.
            if (!experiments.Exists(Value))
            {
                Console.WriteLine("Experiment [ " + Value + " ] does not exists");
                return 1;
            }

            // The access-denied exception is not caught in this method, so it propagates out of
            // DoExecute to its caller instead of becoming an exit code.
            if (user != null)
            {
                if (user.UserType == UserType.Operator)
                {
                    if (!user.Access(Value))
                        throw new InvalidOperationException("You do not have access to the experiment you are trying to edit");
                }
            }

            var record = experiments.GetRecord(Value);
            // The stored experiment is converted with ToObject<Experiment> into the object type
            // that InstrumentEditor takes.
            var experiment = experiments.GetExperiment(record).ToObject<Experiment>();
       
            var editor = new InstrumentEditor(experiment);
            return editor.Run();
        }
    }
}
