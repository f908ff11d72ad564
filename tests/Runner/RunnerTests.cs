/*
 * Drives the Runner's user interface end to end, on the test storage and instrument database. The
 * startup wizard is stepped page by page through its controls: login, experiment list, language
 * and subject. A survey session is run through its view models, one question of each kind per
 * step, and the stored answers and CSV post-action are then checked. The barcode dialog is fed a
 * generated QR code through a simulated camera, and window state is saved and loaded by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LabBench.Core;
using LabBench.Core.Tests.Meta.Survey;
using LabBench.Core.Tests.Meta.Survey.Questions;
using LabBench.Runner;
using LabBench.Runner.Controls;
using LabBench.Runner.Startup;
using LabBench.Runner.ViewModel;
using LabBench.Runner.ViewModel.Tests.Meta.Survey;
using LabBench.Storage;
using LabBench.Tests.Instruments;
using Xunit;

namespace LabBench.Tests.Runner
{
    public class RunnerTests
    {
        [Fact]
        public void TheWizardsLoginRefusesAWrongPasswordAndAcceptsTheRightOne()
        {
            TestStorage.Use();
            // A GUID-based name keeps each run's user distinct in the storage.
            var name = "u" + Guid.NewGuid().ToString("N");
            StorageDB.Users.Add(name).SetPassword("secret");

            using (var wizard = new StartupWizard())
            {
                // The wizard opens on the login page, and its text boxes are found by control
                // name.
                var login = wizard.CurrentPage;
                login.Controls["Username"].Text = name;
                login.Controls["Password"].Text = "wrong";
                // The refusal is shown in a message box; a timer closes it.
                using (var timer = new Timer { Interval = 200, Enabled = true })
                {
                    // Each tick closes every open form other than the wizard, which dismisses the
                    // modal refusal so Next can return.
                    timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != wizard).ToList().ForEach(f => f.Close());
                    wizard.Next();
                }
                // A refused login sets no user and keeps the wizard on the same page.
                Assert.Null(wizard.User);
                Assert.Same(login, wizard.CurrentPage);

                login.Controls["Password"].Text = "secret";
                wizard.Next();
                Assert.Equal(name, wizard.User.Name);
                Assert.IsType<ExperimentPage>(wizard.CurrentPage);
            }
        }

        [Fact]
        public void TheBarcodeDialogReadsTheSubjectFromTheCamera()
        {
            // Writes a 200 by 200 QR code holding S042 to a fresh folder.
            var picture = Path.Combine(TestFolder.Create(), "barcode.png");
            new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write("S042").Save(picture);
            // The variable points the dialog's camera at this file, as the combo box text asserted
            // below shows.
            Environment.SetEnvironmentVariable("LABBENCH_CAMERA_IMAGE", picture);
            try
            {
                using (var dialog = new BarcodeScannerDialog())
                using (var timeout = new Timer { Interval = 10000, Enabled = true })
                {
                    // If no barcode is read, the timeout closes the dialog, ShowDialog then
                    // returns something other than OK, and the assert fails instead of the test
                    // hanging.
                    timeout.Tick += (s, e) => dialog.Close();
                    Assert.Equal("Simulated camera (barcode.png)", dialog.Controls.OfType<ComboBox>().Single().Text);
                    // The camera streams from the moment the dialog is made, before its window shows.
                    System.Threading.Thread.Sleep(500);
                    Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                    Assert.Equal("S042", dialog.Barcode);
                }
            }
            finally
            {
                // Cleared in finally so that later dialogs in the process do not pick up the
                // simulated camera.
                Environment.SetEnvironmentVariable("LABBENCH_CAMERA_IMAGE", null);
            }
        }

        [Fact]
        public void ASurveySessionAnswersEveryQuestionTypeIsStoredAndRunsThePostActions()
        {
            var folder = TestFolder.Create();
            // The CSV post-action writes a column n whose value is the expression 1 + 1, so the
            // file checked below holds 2.
            var experiment = Experiment.Load(InstallSurvey($"<post-actions><export-to-csv name='csv' location='{folder}' filename='answers.csv'>" +
                "<item name='n' value='1 + 1' default='NA'/></export-to-csv></post-actions>"));
            // Opening the session, starting its log and initializing the experiment with it come
            // before the view model is made over both.
            var session = Program.OpenSession(experiment, "S1");
            LocalStorage.InitializeLog(session.SessionRecord);
            experiment.Initialize(session);
            var model = new SessionViewModel(session, experiment);
            model.StartSession();
            model.SelectTest(0);
            var survey = (SurveyViewModel)model.SelectedTest;
            // The view is created so that the Likert answer can be chosen through its radio
            // buttons.
            using var view = ControlCreator.Create(survey);

            model.Start();
            // At most 20 steps, so a survey that never leaves RUNNING ends the loop instead of
            // hanging the test.
            for (int step = 0; step < 20 && model.SelectedTest.State == TestState.RUNNING; step++)
            {
                // Answers whichever question is current. Single throws if the current question ID
                // matches no view or more than one.
                switch (survey.QuestionViews.Single(q => q.QuestionID == survey.QuestionID))
                {
                    case SingleLineTextViewModel text: text.SetAnswer("ABC"); break;
                    case BooleanViewModel boolean: boolean.SetAnswer(true); break;
                    case MultipleChoiceViewModel choice: choice.SetAnswer(1); break;
                    case NumericViewModel numeric:
                        // 17 is refused: it sets an error and disables Next, and 30 is then
                        // accepted.
                        numeric.SetAnswer(17);
                        Assert.NotEmpty(numeric.Error);
                        Assert.False(survey.NextEnabled);
                        numeric.SetAnswer(30);
                        break;
                    // The likert answer is chosen in the survey's view: "Good" is the third choice, of value 3.
                    case LikertViewModel: TestViewTests.All(view).OfType<RadioButton>().Single(b => b.Text == "Good").Checked = true; break;
                    case BooleanListViewModel list: list.SetAnswer("coffee", true); break;
                    case DateTimeViewModel time: time.SetAnswer(new DateTime(2020, 1, 2, 12, 30, 0)); break;
                }
                // Each answer is followed by Advance and then Run.
                model.Advance();
                model.Run();
            }
            // After the last question Next reads Finish, and one more Advance ends the survey.
            Assert.Equal("Finish", survey.NextLabel);
            model.Advance();

            Assert.True(model.ProtocolCompleted);
            // Carriage returns are removed so the comparison does not depend on line endings.
            Assert.Equal("n\n2\n", File.ReadAllText(Path.Combine(folder, "answers.csv")).Replace("\r", ""));
            var stored = (SurveyResult)Session.Load(session.SessionRecord, experiment.Protocol)["S1"];
            Assert.True(stored.Completed);
            // The stored values keep their types: the numeric answer comes back as the double 30.0
            // and the multiple choice as its index 1.
            Assert.Equal(new object[] { true, "ABC", true, 1, 30.0, 3 }, new[] { "welcome", "initials", "slept", "hand", "age", "mood" }.Select(q => stored[q]));
            Assert.True(((IDictionary<string, bool>)stored["today"])["coffee"]);
            Assert.Equal(new DateTime(2020, 1, 2, 12, 30, 0), ((DateTimeAnswer)stored.GetAnswer("meal")).Time);
        }

        [Fact]
        public void TheLanguageChosenInTheWizardIsTheSessionsLanguage()
        {
            // A survey with no post-actions, which the new user below is given access to.
            var record = InstallSurvey("");
            var name = "u" + Guid.NewGuid().ToString("N");
            StorageDB.Users.Add(name).AddExperiment(record.ID);

            using (var wizard = new StartupWizard())
            {
                // This user has no password set, and only the username is filled in before Next.
                wizard.CurrentPage.Controls["Username"].Text = name;
                wizard.Next();
                // Experiments are listed as "name [ id ]".
                Choose(wizard, $"{record.Name} [ {record.ID} ]");
                Assert.IsType<LanguagePage>(wizard.CurrentPage);
                Choose(wizard, "Dansk");
                wizard.CurrentPage.Controls.OfType<TextBox>().Single().Text = "S1";
                wizard.Next();
                Assert.Equal(DialogResult.OK, wizard.DialogResult);

                // The language define is checked only after the session is opened from the
                // wizard's experiment and subject, and the experiment is initialized with it.
                var session = Program.OpenSession(wizard.Experiment, wizard.Subject);
                wizard.Experiment.Initialize(session);
                Assert.Equal("da", TestContext.Defines["Language"]);
            }
        }

        /// <summary>
        /// Selects a list item by its text and presses Next. If the text is absent, IndexOf gives
        /// -1 and the list is left with nothing selected.
        /// </summary>
        private static void Choose(StartupWizard wizard, string item)
        {
            var list = wizard.CurrentPage.Controls.OfType<ListBox>().Single();
            list.SelectedIndex = list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(item);
            wizard.Next();
        }

        /// <summary>
        /// Installs an experiment of the sample survey (no device) with the post-actions given.
        /// </summary>
        private static IExperimentRecord InstallSurvey(string postActions)
        {
            // Builds an experiment XML with a fresh id on the survey protocol and no devices, then
            // deserializes it to get its protocol. It stores the default instrument map for the id
            // and adds the record with the protocol and its assets.
            TestInstruments.Use();
            TestStorage.Use();
            var id = "r" + Guid.NewGuid().ToString("N");
            var xml = $"<experiment id='{id}' name='{id}' protocol='survey@labbench.io'><experimental-setup><devices/><device-mapping/></experimental-setup>{postActions}</experiment>";
            var uninstalled = xml.ToObject<Experiment>();
            LocalStorage.SetInstrumentMap(id, uninstalled.CreateDefaultInstrumentMap().ToXml());
            return StorageDB.Experiments.Add(id, id, xml, LocalStorage.RetrieveProtocol(uninstalled.ProtocolID), uninstalled.Protocol.Assets.RetrieveAllAssets(uninstalled.ProtocolID));
        }

        [Fact]
        public void TheWindowStateIsKeptPerExperiment()
        {
            // Every field is saved under the key state-test and read back. A key never saved loads
            // as null.
            new GUIState { HSplitter = 400, VSplitter = 250, Width = 1000, Height = 700, X = 10, Y = 20, WndState = FormWindowState.Maximized }.Save("state-test");

            var state = GUIState.Load("state-test");

            Assert.Equal(new[] { 400, 250, 1000, 700, 10, 20 }, new[] { state.HSplitter, state.VSplitter, state.Width, state.Height, state.X, state.Y });
            Assert.Equal(FormWindowState.Maximized, state.WndState);
            Assert.Null(GUIState.Load("no-such-experiment"));
        }
    }
}
