using CommandLine;
using LabBench.Configurator.Actions;

namespace LabBench.Configurator
{
    /// <summary>
    /// Entry point of labexp: the first argument names the verb, and the verb's result is the exit
    /// code. Arguments the parser rejects print the help and give 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args) =>
            Parser.Default.ParseArguments<AccessAction, AddAction, ChangeUserAction, CheckAction, DeleteAction,
                EditInstrumentMapAction, ExportAction, LicenseAction, ListAction, RemoveAction, ScanAction,
                VerifyAction, ViewInstrumentMapAction, StorageAction>(args)
                .MapResult((ILabBenchAction action) => action.Execute(), errors => 1);
    }
}
