/*
 * Checks installed devices live, validates an uninstalled experiment file, or validates a protocol
 * from a registered repository, chosen by -d, -e or -p. The device check prints one row per
 * matching instrument and remembers the console lines it used. It then redraws those rows and the
 * system state every 50 ms until a key is pressed or input is redirected. The experiment check
 * runs the same validation as add and lists each issue. The protocol check resolves the ID to a
 * repository, deserializes the protocol and lists what Validate reports.
 */
using LabBench.Core;
using LabBench.Instruments;
using LabBench.Interface;
using LabBench.Interface.Validation;
using LabBench.Storage;
using LabBench.Storage.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using CommandLine;
using System.Globalization;

namespace LabBench.Configurator.Actions
{
    [Verb("check", HelpText = "Check a device, experiment, or protocol")]
    public class CheckAction : LabBenchAction
    {
        /// <summary>
        /// This string is public and static so the nested InstrumentInfo can format rows with the
        /// same five columns as the header.
        /// </summary>
        public static readonly string deviceFmtStr = "{0, -15} {1,-15} {2, -15} {3, -15} {4}";
        /// <summary>
        /// Console rows recorded by Initialize; Update uses them to redraw the status line and to
        /// park the cursor.
        /// </summary>
        private int systemLine;
        private int waitingLine;


        [Option('d', "device", SetName = "device", HelpText = "Check a type of devices installed in the system", Default = null)]
        public string Device { get; set; }

        [Option('e', "experiment", SetName = "experiment", HelpText = "Check an uninstalled experiment definition file (*.expx)", Default = null)]
        public string ExperimentID { get; set; }

        [Option('p', "protocol", SetName = "repository", HelpText = "Check an protocol", Default = null)]
        public string Protocol { get; set; }

        /// <summary>
        /// Holds one instrument's row on the console so it can be redrawn in place; width is how wide
        /// the last drawing was.
        /// </summary>
        private class InstrumentInfo
        {
            private readonly InstrumentRecord instrument;
            private readonly int line;

            /// <summary>
            /// The width starts at zero, so the first Delete writes nothing.
            /// </summary>
            private int width = 0;

            public InstrumentInfo(InstrumentRecord instrument, int line)
            {
                this.instrument = instrument;
                this.line = line;
            }

            /// <summary>
            /// Blanks as many characters as the previous drawing used, so a shorter new row leaves
            /// no stale text. For example, a 60-character row redrawn as 55 characters has its last
            /// 5 cleared.
            /// </summary>
            public void Delete()
            {
                Console.SetCursorPosition(0, line);
                for (int i = 0; i < width; ++i)
                    Console.Write(" ");
            }

            public void Print()
            {
                Delete();
                Console.SetCursorPosition(0, line);
                
                Console.Write(deviceFmtStr, instrument.ID, instrument.Connection, instrument.Error, instrument.Ready, instrument.Advice);
                // The row starts at column 0, so CursorLeft after the write equals the drawn
                // width.
                this.width = Console.CursorLeft;
            }
        }

        /// <summary>
        /// Filled once by Initialize; Update redraws only these rows.
        /// </summary>
        private readonly List<InstrumentInfo> instruments = new List<InstrumentInfo>();

        private void DisplayDeviceTypes()
        {
            Console.WriteLine("Please specify a device type:");
            foreach (var val in ConnectionManager.GetInstruments())
                Console.WriteLine(string.Format("   {0}", val));
        }


        

        private void Initialize(string id)
        {

            Console.WriteLine("Checking the state of installed devices");
            Console.WriteLine();
            Console.WriteLine(deviceFmtStr, "DEVICE ID", "CONNECTION", "ERROR", "READY", "ADVICE");

            // print list of instruments
            foreach (var i in InstrumentDB.Instruments)
            {
                // Used is set on every instrument in the database, so the ones that do not match
                // are marked false.
                i.Used = i.ID.Contains(id);

                if (i.ID.Contains(id))
                {
                    // The current cursor row becomes this instrument's fixed line for all later
                    // redraws.
                    var info = new InstrumentInfo(i, Console.CursorTop);
                    instruments.Add(info);

                    info.Print();
                    Console.WriteLine();
                }
            }


            Console.WriteLine();

            // Remembered so Update can overwrite the System State line in place.
            systemLine = Console.CursorTop;
            Console.WriteLine(string.Format("System State: [Error: {0}, Ready: {1}]   ", InstrumentDB.Error, InstrumentDB.Ready));

            Console.WriteLine();

            // The cursor is left after this prompt, and Update moves it back here after each
            // redraw.
            waitingLine = Console.CursorTop;
            Console.Write("Press any key to exit ...");
        }

        private void Update()
        {
            foreach(var i in instruments)
            {
                i.Print();
            }

            // status
            Console.SetCursorPosition(0, systemLine);
            // A fixed run of spaces clears the old status text before it is rewritten; the
            // trailing spaces in the format string pad it as well.
            Console.Write("                                                                                  ");
            Console.SetCursorPosition(0, systemLine);
            Console.WriteLine(string.Format("System State: [Error: {0}, Ready: {1}]     ", InstrumentDB.Error, InstrumentDB.Ready));
            Console.SetCursorPosition(0, waitingLine);
        }

        private int CheckDevice()
        {
            if (Enum.TryParse(Device, true, out InstrumentType type))
            {
                bool running = true;

                // The cursor is hidden while rows are redrawn and is shown again once the loop
                // ends.
                Console.CursorVisible = false;

                // Passes the parsed type, so "algometry" matches the ID "Algometry:1".
                Initialize(type.ToString());

                while (running)
                {
                    // Sleeping 50 ms between redraws sets the refresh rate.
                    Thread.Sleep(50);
                    Update();

                    // Redirected input ends the check after one refresh, so a script can run it.
                    if (Console.IsInputRedirected || Console.KeyAvailable)
                    {
                        // ReadKey(true) takes the waiting key without echoing it, so it does not
                        // spoil the table.
                        if (!Console.IsInputRedirected)
                            Console.ReadKey(true);

                        running = false;
                    }
                }

                Console.CursorVisible = true;
            }
            else
            {
                // An unknown type lists the valid types and returns 1.
                DisplayDeviceTypes();
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns 1 when any issue is listed, even if the conclusion says the experiment can be
        /// added; as in add, an Error or Fatal issue blocks adding.
        /// </summary>
        private int CheckExperiment()
        {
            var errorCode = 0;



            var fmtStr = " {0,-4} {1,-8} {2,-12} {3}";
            try
            {
                // The sanitized name is compared with the installed experiments. The
                // ArgumentException thrown here is caught below and gives code 1.
                var expId = SanitizeExperimentName(ExperimentID);
              
                // check if the experiment already exists
                if (StorageDB.Experiments.Exists(expId))
                    throw new ArgumentException("Experiment [ " + expId + " ] is allready installed");

                // load from disk
                var experimentPath = GetExperimentFileName(ExperimentID);

                Console.Write("Loading experiment [ " + experimentPath + " ]... ");
                var experiment = Experiment.Load(experimentPath);

                if (experiment != null)
                {
                    Console.WriteLine("done!");
                    Console.Write("Analysing experiment ...");
                    var result = experiment.ValidateUninstalledExperiment();
                    Console.WriteLine("completed");
                    Console.WriteLine();

                    Console.WriteLine(fmtStr, "#", "CODE", "SEVERITY", "ISSUE");

                    if (!result.Empty)
                    {
                        var row = 1;
                        // Becomes false once any Error or Fatal issue is seen, and only chooses
                        // which conclusion is printed.
                        var conclusiveReport = true;

                        foreach (ValidationResult r in result)
                        {
                            Console.WriteLine(fmtStr, row, r.ErrorCode, r.Severity.ToString(), r.Message);
                            ++row;

                            if (r.Severity == ResultSeverity.Error || r.Severity == ResultSeverity.Fatal)
                            {
                                conclusiveReport = false;
                            }
                        }

                        Console.WriteLine();
                        Console.WriteLine(conclusiveReport ? "Conclusion: experiment can be added." : "Conclusion: experiment has errors that prevents it from being added.");

                        errorCode = 1;
                    }
                    else
                    {// no issues
                        Console.WriteLine(" No issues found.");
                    }

                }
                else
                {
                    Console.WriteLine("Could not load protocol: {0}", experimentPath);

                    errorCode = 2;
                }

            }
            catch (ArgumentException ex)
            {
                Console.WriteLine();
                Console.WriteLine("Exception: " + ex.Message);

                errorCode = 1;
            }



            return errorCode;
        }

        public int CheckProtocol()
        {

            var errorCode = 0;

            try
            {
                var fmtStr = " {0,-4} {1,-8} {2,-12} {3}";

                // load from disk
                var id = new ProtocolID(Protocol);
                var repositoryRecord = LocalStorage.GetRepository(id.Repository);
                var repository = repositoryRecord.Instance;

                var protocol = repository.RetrieveProtocol(id).ToObject<Protocol>();

                // A null from ToObject means the retrieved text did not deserialize as a Protocol,
                // which gives code 2.
                if (protocol != null)
                {

                    Console.WriteLine(string.Format(CultureInfo.CurrentCulture, "CHECKING PROTOCOL [ {0} ] FOR ERRORS", Protocol));
                    var result = protocol.Validate();

                    Console.WriteLine();
                    Console.WriteLine(fmtStr, "#", "CODE", "SEVERITY", "ISSUE");

                    // Unlike the experiment check, listed issues do not change the code, so it
                    // stays 0.
                    if (!result.Empty)
                    {
                        var row = 1;
                        foreach (ValidationResult r in result)
                        {
                            Console.WriteLine(fmtStr, row, r.ErrorCode, r.Severity, r.Message);
                            ++row;
                        }
                    }
                    else
                    {// no issues
                        Console.WriteLine(" No issues found.");
                    }

                }
                else
                {
                    Console.WriteLine(string.Format(CultureInfo.CurrentCulture, "Could not load protocol: {0}", Protocol));

                    errorCode = 2;
                }

            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                errorCode = 1;
            }


            return errorCode;
        }


        /// <summary>
        /// Device, then experiment, then protocol; the option sets normally leave only one of them
        /// non-null.
        /// </summary>
        public override ConfigOperation Operation
        {
            get
            {
                if (Device != null)
                    return ConfigOperation.CheckDevices;

                if (ExperimentID != null)
                    return ConfigOperation.CheckExperiment;

                if (Protocol != null)
                    return ConfigOperation.CheckProtocol;

                return ConfigOperation.Invalid;
            }
        }

        public override int DoExecute(IUserRecord record)
        {
            switch (Operation)
            {
                case ConfigOperation.CheckDevices:
                    return CheckDevice();
                case ConfigOperation.CheckExperiment:
                    return CheckExperiment();
                case ConfigOperation.CheckProtocol:
                    return CheckProtocol();
                default:
                    throw new ArgumentException(string.Format("Invalid operation: {0}", Operation));
            }
        }
    }
}
