/* 
 * LabBench.Configurator
 * 
 * Export an experiment
 * 
 */
using CommandLine;
using LabBench.Core;
using LabBench.Export;
using LabBench.Export.Json;
using LabBench.Export.Matlab;
using LabBench.Storage;
using System;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Verb "export". Loads the experiment, gathers its data, and writes it with the exporter that
    /// matches --format, followed by the experiment's logs.
    /// </summary>
    [Verb("export", HelpText = "Export the data from an experiment to the current directory")]
    public class ExportAction : LabBenchAction
    {
        /// <summary>
        /// The internal export formats. GetExportFormat maps the --format string onto these values.
        /// </summary>
        enum ExportFormat
        {
            MATLAB,
            JSON
        }

        /// <summary>
        /// Matching is exact and case-sensitive: only "matlab" or "json" are accepted. For example,
        /// "MATLAB" makes GetExportFormat throw ArgumentException, which DoExecute reports with
        /// exit code 3.
        /// </summary>
        [Option('f', "format", Required =false, Default ="json", HelpText ="The format to export (matlab, json [ default ])")]
        public string Format { get; set; }

        [Value(0, HelpText = "The experiment to export its data", Required = true, MetaName = "experiment-id")]
        public string Value { get; set; }


        private ExportFormat GetExportFormat()
        {
            switch (Format)
            {
                case "matlab":
                    return ExportFormat.MATLAB;
                case "json":
                    return ExportFormat.JSON;
            }

            throw new ArgumentException("Unknown export format: " + Format);
        }

        /// <summary>
        /// Creates a new exporter on each call. An unknown format string already throws inside
        /// GetExportFormat, so the final InvalidOperationException is reached only for an enum
        /// value that has no case here.
        /// </summary>
        private DataExporter GetExporter()
        {
            switch (GetExportFormat())
            {
                case ExportFormat.MATLAB:
                    return new MatlabExporter();
                case ExportFormat.JSON:
                     return new JsonExporter();
            }

            throw new InvalidOperationException("Unknown export format");
        }

        public override ConfigOperation Operation => ConfigOperation.Export;

        /// <summary>
        /// Exit codes: 0 on success; 1 when the ID is not in StorageDB; 2 when Experiment.Load
        /// returns null; 3 for any exception during export. The experiment is loaded before the
        /// access check, and an access denial throws out of the method rather than producing a
        /// code.
        /// </summary>
        public override int DoExecute(IUserRecord user)
        {
            int returnValue = 0;

            if (StorageDB.Experiments.Exists(Value))
            {
                var record = StorageDB.Experiments.GetRecord(Value);
                var experiment = Experiment.Load(record);

                if (user != null)
                {
                    if (user.UserType == UserType.Operator)
                    {
                        if (!user.Access(Value))
                            throw new InvalidOperationException("You do not have access to the experiment you are trying to export");
                    }
                }
                if (experiment != null)
                {
                    Console.WriteLine("EXPORTING DATA FOR EXPERIMENT [ ID: {0}, Format: {1} ] ", Value, Format);
                    
                    try
                    {
                        // The data is gathered before the exporter is chosen, so a bad format is
                        // only detected after GetData. ExportLogs runs only if Export did not
                        // throw.
                        DataStruct data = experiment.GetData();
                        DataExporter exporter = GetExporter();
                        exporter.Export(Value, data);
                        experiment.ExportLogs();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(" Error: Failed to export data for experiment [ " + e.Message + " ].");
                        returnValue = 3;
                    }
                }
                else
                {
                    Console.WriteLine(" Error: Experiment [ {0} ] not found in the system.", Value);
                    returnValue = 2;
                }
            }
            else
            {
                Console.WriteLine(" Error: Experiment [ {0} ] not found in the system.", Value);
                returnValue = 1;
            }

            return returnValue;
        }
    }
}
