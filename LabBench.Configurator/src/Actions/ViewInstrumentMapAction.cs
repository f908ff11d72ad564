/*
 * Runs the "view" command-line verb, which loads a stored experiment by ID and prints its
 * instrument map through InstrumentViewer.Display under an "Instrument Map:" heading.
 */
using CommandLine;
using LabBench.Configurator.Utility;
using LabBench.Core;
using LabBench.Storage;
using System;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Implementation of the view instrument map action for the configurator
    /// </summary>
    [Verb("view", HelpText = "View the setup of an experiment")]
    public class ViewInstrumentMapAction : LabBenchAction
    {
        [Value(0, MetaName = "experiment-id", Required = true, HelpText = "The experiment to view")]
        public string ID { get; set; }


        override public ConfigOperation Operation
        {
            get { return ConfigOperation.ViewInstrumentMap; }
        }

        public override int DoExecute(IUserRecord user)
        {

            // An ID not present in storage skips loading and printing, so the method prints
            // nothing and returns 0, the same value it returns after a successful display.
            if (StorageDB.Experiments.Exists(ID))
            {
                IExperimentRecord record = StorageDB.Experiments.GetRecord(ID);

                System.Console.Write($"Loading experiment ... ");
                Experiment experiment = Experiment.Load(record);
                System.Console.WriteLine("completed");
                System.Console.WriteLine();

                System.Console.WriteLine("Instrument Map:");
                System.Console.WriteLine();
                InstrumentViewer.Display(experiment);
            }


            return 0;
        }
    }
}
