/*
 * Drives labexp.exe under mono, one process per command, in a working folder of its own for each
 * test, with the repository and licence-server environment variables set to file URIs of folders
 * under stubs in the repository root. Every test but the storage one starts with Setup, which
 * copies the example experiments in and creates file storage and the admin user. Check and Answer
 * then put the admin login ahead of standard input and assert on the printed text and the exit
 * code. Commands share nothing but what labexp leaves in the working folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace LabBench.Tests.Configurator
{
    /// <summary>
    /// Runs labexp as an administrator does, one process per verb in a fresh working folder with
    /// the repository and licence-server stand-ins, and reads its output and exit code.
    /// </summary>
    public class ConfiguratorTests
    {
        /// <summary>
        /// Username line, then password line, matching the order in which labexp asks for them
        /// before it reads any input that follows.
        /// </summary>
        private const string Login = "admin\nsecret\n";
        /// <summary>
        /// Resolved once for the whole test class, since it is static.
        /// </summary>
        private static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own folder
        /// from TestFolder.Create.
        /// </summary>
        private readonly string folder = TestFolder.Create();

        /// <summary>
        /// Climbs parent folders until one holds stubs/protocol-repository. TrimEnd is needed
        /// because BaseDirectory ends in a slash, and GetDirectoryName of "a/b/" gives "a/b", which
        /// would not climb. If no folder matches, the climb reaches the root, gets null, and
        /// Path.Combine throws.
        /// </summary>
        private static string FindRoot(string dir) =>
            Directory.Exists(Path.Combine(dir, "stubs", "protocol-repository")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        private (int Code, string Output) Run(string input, params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "labexp.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // The trailing slash makes the URI name a folder: for example,
            // .../stubs/protocol-repository/ rather than a file named protocol-repository.
            start.EnvironmentVariables["LABBENCH_REPOSITORY"] = new Uri(Path.Combine(Root, "stubs", "protocol-repository") + "/").AbsoluteUri;
            start.EnvironmentVariables["LABBENCH_LICENSE_SERVER"] = new Uri(Path.Combine(Root, "stubs", "license-server") + "/").AbsoluteUri;

            using (var process = Process.Start(start))
            {
                // Stdin is closed before the output is read, so a prompt that asks for more lines
                // than were given gets end of input instead of waiting forever. Output is read to
                // the end before WaitForExit, so a full output pipe cannot block the child while
                // the test waits.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// File storage, the sample experiments and the administrator admin (password secret).
        /// </summary>
        private void Setup()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "examples"), "*.expx"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

            // No login is sent here or for the first user. The admin's password is given twice,
            // once as the entry and once as the confirmation, and -t 2 is the user type.
            Assert.Equal(0, Run("", "storage", "-m", "file", "-c", "data").Code);
            Assert.Equal(0, Run("secret\nsecret\n", "add", "-u", "admin", "-t", "2").Code);
        }

        private void Check(int code, string text, params string[] args) => Answer(code, text, "", args);

        /// <summary>
        /// Logs in as admin, then gives the input.
        /// </summary>
        private void Answer(int code, string text, string input, params string[] args)
        {
            // The output check comes first and carries the whole output as its message, so a
            // failure shows what labexp printed.
            var (exit, output) = Run(Login + input, args);
            Assert.True(output.Contains(text), output);
            Assert.Equal(code, exit);
        }

        [Fact]
        public void StorageIsSetUpAndShown()
        {
            Assert.Contains("Creating storage method [ File ] at [ data ]: completed!", Run("", "storage", "-m", "file", "-c", "data").Output);
            Assert.Contains("data", Run("", "storage", "-d").Output);
            // An unknown storage method gives exit code 1.
            Assert.Equal(1, Run("", "storage", "-m", "tape", "-c", "data").Code);
        }

        [Fact]
        public void UsersAreAddedChangedAndRemoved()
        {
            Setup();
            // A wrong password ends the command with code 1 before the verb runs.
            var (code, output) = Run("admin\nwrong\n", "list", "-u");
            Assert.Contains("Wrong password for user [ admin ]", output);
            Assert.Equal(1, code);
            Answer(0, "User added!", "pw\npw\n", "add", "-u", "ann", "-t", "1");
            Check(1, "A user with username [ ann ] allready exists", "add", "-u", "ann", "-t", "1");
            // The user types match these numbers: ann was added with -t 1 and is reported as
            // Investigator, and -t 0 turns her into Operator.
            Check(0, "from [ Investigator ] to [ Operator ]", "user", "-c", "-t", "0", "ann");
            Answer(0, "Password updated", "pw2\npw2\n", "user", "-p", "ann");
            // Logging in as ann with pw2 shows the password change took effect.
            Assert.Equal(0, Run("ann\npw2\n", "list", "-u", "ann").Code);
            Check(0, "User [ ann ] removed", "remove", "-u", "ann");
            Check(1, "User [ ann ] does not exists", "list", "-u", "ann");
        }

        [Fact]
        public void RepositoriesAreListedRemovedAndAdded()
        {
            Setup();
            Check(0, "Sample cuff algometry", "list", "-r", "labbench.io");
            Check(0, "done!", "remove", "-r", "labbench.io");
            Check(1, "does not exists", "list", "-r", "labbench.io");
            // Adding the same stub folder again (here without a trailing slash) brings back the
            // labbench.io repository removed above.
            Check(0, "Repository [ labbench.io ]", "add", "-r", new Uri(Path.Combine(Root, "stubs", "protocol-repository")).AbsoluteUri);
        }

        [Fact]
        public void ExperimentFilesAndProtocolsAreChecked()
        {
            Setup();
            // The file has no experimental-setup element, which is what the check at exit code 1
            // reports. Adding it fails with code 3 and points back to the check command.
            File.WriteAllText(Path.Combine(folder, "broken.expx"), "<experiment id='broken' name='Broken' protocol='survey@labbench.io' />");
            Check(0, "No issues found.", "check", "-p", "survey@labbench.io");
            Check(0, "No issues found.", "check", "-e", "survey.expx");
            Check(1, "No experimental setup has been defined", "check", "-e", "broken");
            Check(3, "Please run: labexp check -e broken", "add", "-e", "broken.expx");
        }

        [Fact]
        public void ExperimentsAreAddedListedAndRemoved()
        {
            Setup();
            Check(0, "No devices are used by this experiment.", "add", "-e", "survey.expx");
            Check(0, "Sample survey", "list", "-e");
            Check(1, "Experiment [ survey ] is allready installed", "add", "-e", "survey.expx");
            // With -o, the experiment that gave code 1 just above is installed again, replacing
            // the old one.
            Check(0, "Adding protocol [ survey ]", "add", "-o", "-e", "survey.expx");
            Check(0, "completed!", "remove", "-e", "survey");
            Check(1, "Experiment [ survey ] not found", "list", "-e", "survey");
        }

        [Fact]
        public void AccessIsGrantedAndWithdrawn()
        {
            Setup();
            // The results of these setup commands are not asserted; other tests cover them.
            Run(Login, "add", "-e", "survey.expx");
            Run(Login + "pw\npw\n", "add", "-u", "ann", "-t", "1");
            Check(0, "User [ ann ] added as an [ Investigator ] to experiment [ survey ]", "access", "-a", "-i", "survey", "ann");
            // The six leading spaces match the indent under which the user's experiments are
            // listed.
            Check(0, "      survey", "list", "-u", "ann");
            Check(0, "User [ ann ] removed from experiment [ survey ]", "access", "-r", "-i", "survey", "ann");
            Check(1, "Experiment [ unknown ] does not exists", "access", "-a", "-i", "unknown", "ann");
        }

        [Fact]
        public void InstrumentMapIsViewedEditedAndVerified()
        {
            Setup();
            Run(Login, "add", "-e", "survey.expx");
            Check(0, "No devices are used by this experiment.", "view", "survey");
            Check(0, "EDITING THE INSTRUMENT MAP OF EXPERIMENT [ survey ]", "edit", "survey");
            Check(0, "No issues found.", "verify", "survey");
            Check(1, "Experiment [ unknown ] does not exists", "verify", "unknown");
        }

        [Fact]
        public void DataIsExportedAndSessionsDeleted()
        {
            Setup();
            Run(Login, "add", "-e", "survey.expx");
            Check(0, "Format: matlab", "export", "-f", "matlab", "survey");
            Check(0, "Format: json", "export", "survey");
            // After both exports, the working folder holds all three files.
            Assert.True(new[] { "survey.mat", "survey.json", "survey.md" }.All(f => File.Exists(Path.Combine(folder, f))));
            Check(3, "Unknown export format: xml", "export", "-f", "xml", "survey");
            // The confirmation phrase is passed with -o; the unknown experiment below still fails
            // with code 1.
            Check(0, "Deleting all sessions", "delete", "-e", "survey", "-o", "I know what I am doing");
            Check(1, "Experiment [ unknown ] does not exists", "delete", "-e", "unknown", "-o", "I know what I am doing");
        }

        [Fact]
        public void DevicesStopAtTheLicenceGate()
        {
            Setup();
            // The licence-server stub refuses the scanned cuff, yet scan still exits 0 and writes
            // its .devx file.
            Check(0, "Unlicensed (CPAR-1001)", "scan", "algometry", "-c");
            Assert.True(File.Exists(Path.Combine(folder, "CPAR-1001.devx")));
            Check(0, "Failed                          N/A        Invalid license", "add", "-d", "algometry");
            Check(3, "Failed to add experiment as it contained errors.", "add", "-e", "algometry.expx");

            // An installed cuff, as if its licence had been there when it was added.
            File.WriteAllText(Path.Combine(folder, "C:\\LabBench27", "instruments.xml"),
                "<InstrumentDB><records id='Algometry:1' type='Algometry' connection='COM1' identity='CPAR-1001' /></InstrumentDB>");
            // With the record present, list, check and license each report the missing licence but
            // exit 0, and remove still deletes the device.
            Check(0, "No license", "list", "-d");
            Check(0, "No license found for device [ Algometry:1 ]", "check", "-d", "algometry");
            Check(0, "No license found", "license", "Algometry:1");
            Check(0, "Device [ Algometry:1 ] removed.", "remove", "-d", "Algometry:1");
        }
    }
}
