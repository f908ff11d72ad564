/*
 * Backs the runner's session screen for one Session and its Experiment, holding a view model for
 * each protocol test and tracking which one is selected by index. The button flags, their hint
 * texts and the Advice line are recomputed from the selected test's state and InstrumentDB
 * readiness, either by Heartbeat or by UpdateGUI after a selection or state change. Start, Pause,
 * Abort and Accept act only while their matching flag is set, so they rely on UpdateGuiState
 * having run for the current state. State changes arrive through the static Test.StateChanged
 * event: they are forwarded to the test's view model, toggle TestTimerEnabled, and on a completed
 * test run the post-actions and move on to the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LabBench.Core;
using LabBench.Instruments;
using LabBench.Interface;
using LabBench.Storage;

namespace LabBench.Runner.ViewModel
{
    using static Log;

    public class SessionViewModel : ViewModelBase
    {
        const string programName = "LabBench(R) Runner";

        /// <summary>
        /// Holds the same text that CreateTitle builds, so the title is correct before the
        /// constructor resets it.
        /// </summary>
        private string _title = $"{programName} ({LocalStorage.VersionInformation})";
        private bool _previousEnabled;
        private bool _nextEnabled;
        private bool _startEnabled;
        private bool _abortEnabled;
        private bool _pauseEnabled;
        private bool _acceptEnabled;
        private bool _protocolViewEnabled;
        private bool _controlViewEnabled;
        private bool _aboutEnabled = true;
        private bool _advanceEnabled = true;
        /// <summary>
        /// Cleared while the selected test is RUNNING and set again for every other handled state
        /// in TestStateChanged.
        /// </summary>
        private bool _logSelectionAllowed = true;
        private string _advice = "";
        private string _startAdvice = "";
        private string _pauseAdvice = "";
        private string _abortAdvice = "";
        private string _acceptAdvice = "";
        /// <summary>
        /// Default in milliseconds until a test's UpdateRate replaces it, which happens on each
        /// start, activation and Run call.
        /// </summary>
        private int _testInterval = 1000;

        /// <summary>
        /// Keyed by test ID; Dictionary.Add throws on a duplicate ID, so a protocol with two tests
        /// sharing an ID fails in the constructor.
        /// </summary>
        private readonly Dictionary<string, TestViewModel> tests = new Dictionary<string, TestViewModel>();
        /// <summary>
        /// Set true only when the selected test reports RUNNING, and false for PENDING, READY,
        /// BLOCKED, PAUSED and COMPLETED.
        /// </summary>
        bool testTimerEnabled;
        private TestViewModel selectedTest;

        /// <summary>
        /// Both arguments are required; the event handler is attached before the view models exist,
        /// so it reads them through GetSelectedTest and the dictionary rather than assuming they
        /// are ready.
        /// </summary>
        public SessionViewModel(Session session, Experiment experiment)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (experiment == null)
                throw new ArgumentNullException(nameof(experiment));
            Experiment = experiment;
            Session = session;
            // StateChanged is subscribed on the Test type, so this handler receives changes from
            // any test; TestStateChanged checks the sender against the selection and the
            // dictionary.
            Test.StateChanged += TestStateChanged;
            CreateTestViewModels();
        }

        private void CreateTestViewModels()
        {
            foreach (Test test in Experiment.Protocol.Tests)
            {
                // ViewModelCreator may return null for a test type it does not handle; such tests
                // are left out of the dictionary and can never be selected.
                var viewModel = ViewModelCreator.Create(test, this);
                if (viewModel != null)
                {
                    tests.Add(test.ID, viewModel);
                }
            }

            // Produces the same text as the field initializer, so this only raises a change
            // notification if the title had been altered.
            Title = CreateTitle();
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private static string CreateTitle() => programName + $" ({LocalStorage.VersionInformation})";

        public bool PreviousEnabled
        {
            get => _previousEnabled;
            set => SetProperty(ref _previousEnabled, value);
        }

        public bool NextEnabled
        {
            get => _nextEnabled;
            set => SetProperty(ref _nextEnabled, value);
        }

        public bool StartEnabled
        {
            get => _startEnabled;
            set => SetProperty(ref _startEnabled, value);
        }

        public bool AbortEnabled
        {
            get => _abortEnabled;
            set => SetProperty(ref _abortEnabled, value);
        }

        public bool PauseEnabled
        {
            get => _pauseEnabled;
            set => SetProperty(ref _pauseEnabled, value);
        }

        public bool AcceptEnabled
        {
            get => _acceptEnabled;
            set => SetProperty(ref _acceptEnabled, value);
        }

        public bool AboutEnabled
        {
            get => _aboutEnabled;
            set => SetProperty(ref _aboutEnabled, value);
        }

        public bool AdvanceEnabled
        {
            get => _advanceEnabled;
            set => SetProperty(ref _advanceEnabled, value);
        }

        public bool LogSelectionAllowed
        {
            get { return _logSelectionAllowed; }
            set { SetProperty(ref _logSelectionAllowed, value); }
        }

        public string Advice
        {
            get => _advice;
            set => SetProperty(ref _advice, value);
        }

        /// <summary>
        /// Maps the state to operator text; READY and COMPLETED share a message, and any state not
        /// listed yields an empty string.
        /// </summary>
        private static string GetTestAdvice(Core.Test test)
        {
            string testAdvice = "";
            switch (test.State)
            {
                case TestState.BLOCKED:
                    testAdvice = test.GetBlockReason();
                    break;
                case TestState.EXCLUDED:
                    testAdvice = test.GetExclusionReason();
                    break;
                case TestState.PENDING:
                    testAdvice = "Please accept or reject the result of the test.";
                    break;
                case TestState.PAUSED:
                    testAdvice = "Test is paused, press Start to reactive the test or Abort to cancel";
                    break;
                case TestState.RUNNING:
                    testAdvice = test.PausePossible
                        ? "Test is running, press Pause or press Abort to stop the test"
                        : "Test is running, press Abort to stop the test";
                    break;
                case TestState.READY:
                case TestState.COMPLETED:
                    testAdvice = "Test is ready to start";
                    break;
            }

            return testAdvice;
        }

        /// <summary>
        /// For a PENDING test the test's own text always wins, because accepting or rejecting needs
        /// no instruments; every other listed state shows InstrumentDB.Advice instead while the
        /// instruments are not ready.
        /// </summary>
        private void UpdateAdvice()
        {
            var selectedTest = GetSelectedTest();
            if (selectedTest != null)
            {
                string testAdvice = GetTestAdvice(selectedTest);
                switch (selectedTest.State)
                {
                    case TestState.BLOCKED:
                    case TestState.READY:
                    case TestState.RUNNING:
                    case TestState.PAUSED:
                    case TestState.COMPLETED:
                    case TestState.EXCLUDED:
                        Advice = InstrumentDB.Ready ? testAdvice : InstrumentDB.Advice;
                        break;
                    case TestState.PENDING:
                        Advice = testAdvice;
                        break;
                }
            }
            else
            {
                // With nothing selected, Advice is only overwritten while the instruments are not
                // ready; otherwise its previous text stays.
                if (!InstrumentDB.Ready)
                {
                    Advice = InstrumentDB.Advice;
                }
            }
        }

        public string StartAdvice
        {
            get => _startAdvice;
            set => SetProperty(ref _startAdvice, value);
        }

        public string PauseAdvice
        {
            get => _pauseAdvice;
            set => SetProperty(ref _pauseAdvice, value);
        }

        public string AbortAdvice
        {
            get => _abortAdvice;
            set => SetProperty(ref _abortAdvice, value);
        }

        public string AcceptAdvice
        {
            get => _acceptAdvice;
            set => SetProperty(ref _acceptAdvice, value);
        }

        public bool ProtocolViewEnabled
        {
            get => _protocolViewEnabled;
            set => SetProperty(ref _protocolViewEnabled, value);
        }

        public bool ControlViewEnabled
        {
            get => _controlViewEnabled;
            set => SetProperty(ref _controlViewEnabled, value);
        }

        /// <summary>
        /// Read by Run as the interval handed to the running test; Start, AutoStart and Run refresh
        /// it from the test's UpdateRate.
        /// </summary>
        public int TestInterval
        {
            get => _testInterval;
            set => SetProperty(ref _testInterval, value);
        }

        public bool TestTimerEnabled
        {
            get => testTimerEnabled;
            set => SetProperty(ref testTimerEnabled, value);
        }

        public TestViewModel SelectedTest
        {
            get => selectedTest;
            set => SetProperty(ref selectedTest, value);
        }

        /// <summary>
        /// Updated at the end of TestStateChanged from the selected test, not from the event
        /// argument.
        /// </summary>
        private Core.TestState _selectedTestState;

        public TestState SelectedTestState
        {
            get => _selectedTestState;
            set => SetProperty(ref _selectedTestState, value);
        }

        private bool _displayInstructions = false;

        public bool DisplayInstructions
        {
            get => _displayInstructions;
            set => SetProperty(ref _displayInstructions, value);
        }

        /// <summary>
        /// Filled lazily from the dictionary's values the first time Tests is read;
        /// PreviousPossible, NextPossible, GetTestIndex and ProtocolCompleted use this field
        /// directly, so they need Tests to have been read first (SelectTest does this through
        /// NumberOfTests).
        /// </summary>
        private List<TestViewModel> testList;

        /// <summary>
        /// Cached after the first read; the dictionary is only filled in the constructor, so the
        /// cache does not go stale.
        /// </summary>
        public List<TestViewModel> Tests
        {
            get
            {
                if (testList == null)
                {
                    testList = tests.Select(t => t.Value).ToList();
                }

                return testList;
            }
        }

        /// <summary>
        /// Advice is refreshed before the flags, the reverse of UpdateGUI; the two methods set
        /// disjoint properties, so either order gives the same result.
        /// </summary>
        public void Heartbeat()
        {
            UpdateAdvice();
            UpdateGuiState();
        }

        /// <summary>
        /// Passes And the condition that a test is COMPLETED or EXCLUDED, so excluded tests do not
        /// hold back the post-actions.
        /// </summary>
        public bool ProtocolCompleted =>
            testList.And(t => t.Test.State == TestState.COMPLETED || t.Test.State == TestState.EXCLUDED);

        /// <summary>
        /// Sets every flag and hint for the selected test's state; with no selection nothing is
        /// changed, so the flags keep their last values (all false at construction except About and
        /// Advance).
        /// </summary>
        private void UpdateGuiState()
        {
            var test = GetSelectedTest();
            if (test != null)
            {
                switch (test.State)
                {
                    case TestState.READY:
                        // A READY test shows its instructions panel only when the test has
                        // instructions enabled.
                        ControlViewEnabled = test.InstructionsEnabled;
                        DisplayInstructions = test.InstructionsEnabled;
                        PreviousEnabled = PreviousPossible;
                        NextEnabled = NextPossible;
                        StartEnabled = InstrumentDB.Ready;
                        AcceptEnabled = AbortEnabled = PauseEnabled = false;
                        ProtocolViewEnabled = true;
                        AboutEnabled = true;
                        StartAdvice = InstrumentDB.Ready
                            ? "Start the selected test"
                            : "Cannot start the test as the instruments are not ready";
                        PauseAdvice = "Cannot pause as no test is currently running";
                        AbortAdvice = "Cannot stop as no test is currently running";
                        AcceptAdvice =
                            "Cannot accept the results from a test as no results is currently available";
                        break;
                    case TestState.COMPLETED:
                        // After completion the instructions are shown only when they are set to
                        // override the results view, so otherwise the results stay visible.
                        ControlViewEnabled = test.InstructionsEnabled && test.InstructionsOverrrideResults;
                        DisplayInstructions = ControlViewEnabled;
                        PreviousEnabled = PreviousPossible;
                        NextEnabled = NextPossible;
                        // A blocked completed test cannot be rerun even with the instruments
                        // ready, though StartAdvice here looks only at the instruments.
                        StartEnabled = !test.Blocked && InstrumentDB.Ready;
                        PauseEnabled = AcceptEnabled = AbortEnabled = false;
                        ProtocolViewEnabled = true;
                        AboutEnabled = true;
                        StartAdvice = InstrumentDB.Ready
                            ? "Restart the selected test"
                            : "Cannot start the test as the instruments are not ready";
                        PauseAdvice = "Cannot pause as no test is currently running";
                        AbortAdvice = "Cannot stop as no test is currently running";
                        AcceptAdvice =
                            "Cannot accept the results from a test as no results is currently available";
                        break;
                    case TestState.RUNNING:
                        ControlViewEnabled = true;
                        DisplayInstructions = false;
                        StartEnabled = AcceptEnabled = NextEnabled = PreviousEnabled = false;
                        // When pausing is possible, Abort is disabled while running; the operator
                        // must pause first, and the PAUSED case then enables Abort.
                        AbortEnabled = !test.PausePossible;
                        PauseEnabled = test.PausePossible;
                        ProtocolViewEnabled = false;
                        AboutEnabled = false;
                        StartAdvice = "Cannot start the selected test as it is currently running";
                        PauseAdvice = "Pause the test";
                        AbortAdvice = test.PausePossible
                            ? "Please pause the test, before it can be aborted."
                            : "Abort the test and discard its current data";
                        AcceptAdvice =
                            "Cannot accept the results from a test as no results is currently available";
                        break;
                    case TestState.PAUSED:
                        ControlViewEnabled = true;
                        DisplayInstructions = false;
                        // Start on a paused test calls Activate in Start rather than starting
                        // again, so it resumes instead of restarting.
                        StartEnabled = InstrumentDB.Ready;
                        AcceptEnabled = NextEnabled = PreviousEnabled = PauseEnabled = false;
                        AbortEnabled = true;
                        ProtocolViewEnabled = false;
                        AboutEnabled = true;
                        StartAdvice = InstrumentDB.Ready
                            ? "Restart the paused test"
                            : "Cannot restart the paused test as the instruments are not ready";
                        PauseAdvice = "The test is paused";
                        AbortAdvice = "Abort the test and discard its current results";
                        AcceptAdvice =
                            "Cannot accept the results from a test as no results is currently available";
                        break;
                    case TestState.PENDING:
                        ControlViewEnabled = true;
                        DisplayInstructions = false;
                        // Navigation and Start are locked while results await a decision; Accept
                        // and Abort are the only ways out of PENDING.
                        StartEnabled = PauseEnabled = NextEnabled = PreviousEnabled = false;
                        AcceptEnabled = AbortEnabled = true;
                        ProtocolViewEnabled = false;
                        AboutEnabled = true;
                        StartAdvice = "Cannot start the selected test as it is currently pending";
                        PauseAdvice = "Cannot pause as the test is not running";
                        AbortAdvice = "Discard the results";
                        AcceptAdvice = "Accept and save the results";
                        break;
                    case TestState.BLOCKED:
                        ControlViewEnabled = test.InstructionsEnabled;
                        DisplayInstructions = test.InstructionsEnabled;
                        PreviousEnabled = PreviousPossible;
                        NextEnabled = NextPossible;
                        PauseEnabled = AcceptEnabled = AbortEnabled = StartEnabled = false;
                        ProtocolViewEnabled = true;
                        AboutEnabled = true;
                        StartAdvice = "Cannot start as the test is blocked";
                        PauseAdvice = "Cannot pause as no test is currently running";
                        AbortAdvice = "Cannot stop as no test is currently running";
                        AcceptAdvice =
                            "Cannot accept the results from a test as no results is currently available";
                        break;
                    case TestState.EXCLUDED:
                        ControlViewEnabled = test.InstructionsEnabled;
                        DisplayInstructions = test.InstructionsEnabled;
                        PreviousEnabled = PreviousPossible;
                        NextEnabled = NextPossible;
                        PauseEnabled = AcceptEnabled = AbortEnabled = StartEnabled = false;
                        ProtocolViewEnabled = true;
                        AboutEnabled = true;
                        StartAdvice = "Cannot start as the test has been excluded from the protocol";
                        PauseAdvice = "Cannot pause as no test is currently running";
                        AbortAdvice = "Cannot stop as no test is currently running";
                        AcceptAdvice =
                            "Cannot accept the results from a test as no results is currently available";
                        break;
                }
            }
        }

        /// <summary>
        /// An explicit Previous ID takes priority: if set, the answer is only whether that ID is in
        /// the list, with no fallback to the index.
        /// </summary>
        private bool PreviousPossible
        {
            get
            {
                var test = GetSelectedTest();
                if (test?.Previous != null)
                {
                    string id = test.Previous;
                    return testList.Any(t => t.Test.ID == id);
                }

                // Without a Previous ID, any test after the first has a predecessor; at index 0 or
                // with nothing selected (-1) this is false.
                return SelectedIndex > 0;
            }
        }

        /// <summary>
        /// As PreviousPossible, an explicit Next ID decides on its own; if the named test is not in
        /// the list, Next is disabled.
        /// </summary>
        private bool NextPossible
        {
            get
            {
                var test = GetSelectedTest();
                if (test?.Next != null)
                {
                    string id = test.Next;
                    return testList.Any(t => t.Test.ID == id);
                }

                // With 3 tests and index 2 this is 2 < 2, false; at index -1 it is true, so
                // NextTest then selects index 0.
                return SelectedIndex < NumberOfTests - 1;
            }
        }

        /// <summary>
        /// -1 means nothing is selected yet, which lets SelectTest(0) pass its same-index check on
        /// the first call.
        /// </summary>
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        private int NumberOfTests => Tests.Count;

        public Experiment Experiment { get; }

        public Core.Session Session { get; }

        /// <summary>
        /// Returns the model behind the selected view model, or null when nothing is selected.
        /// </summary>
        private Core.Test GetSelectedTest()
        {
            Core.Test test = null;
            if (SelectedTest != null)
            {
                test = SelectedTest.Test;
            }

            return test;
        }

        /// <summary>
        /// Linear search of the cached list by ID; -1 when the ID is not present.
        /// </summary>
        private int GetTestIndex(string id)
        {
            for (int i = 0; i < testList.Count; i++)
            {
                if (testList[i].Test.ID == id)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only logs the session and, for localized protocols, the chosen language; it changes no
        /// state.
        /// </summary>
        public void StartSession()
        {
            Log.Status(SessionInformation());
            if (Experiment.Protocol.IsLocalized)
            {
                Log.Status("Selected language: " + Experiment.Protocol.SelectedLanguage);
            }
        }

        /// <summary>
        /// The operator part is omitted when the session has none.
        /// </summary>
        private string SessionInformation() =>
            Session.Operator != null
                ? $"SESSION STARTED [ {Session.Name} ] (Operator: {Session.Operator.Name})"
                : $"SESSION STARTED [ {Session.Name} ]";

        /// <summary>
        /// Because NextPossible already fails when a Next ID is not found, the index fallback below
        /// is only reached when the test has no Next ID.
        /// </summary>
        public void NextTest()
        {
            if (NextPossible)
            {
                var test = GetSelectedTest();
                if (test?.Next != null)
                {
                    string next = test.Next;
                    int index = GetTestIndex(next);
                    if (index >= 0)
                    {
                        SelectTest(index);
                        return;
                    }
                }

                // SelectTest ignores an out-of-range index, so this cannot step past the last
                // test.
                SelectTest(SelectedIndex + 1);
            }
        }

        public void PreviousTest()
        {
            // Gated on SelectedIndex > 0 rather than PreviousPossible, so at index 0 nothing
            // happens even if the test names a Previous ID.
            if (SelectedIndex > 0)
            {
                var test = GetSelectedTest();
                if (test?.Previous != null)
                {
                    string previous = test.Previous;
                    int index = GetTestIndex(previous);
                    if (index >= 0)
                    {
                        SelectTest(index);
                        return;
                    }
                }

                SelectTest(SelectedIndex - 1);
            }
        }

        /// <summary>
        /// Out-of-range indexes and reselecting the current index are ignored, so the test's
        /// parameters are not refreshed and no GUI update happens in those cases.
        /// </summary>
        public void SelectTest(int index)
        {
            if (index < NumberOfTests && index >= 0)
            {
                if (SelectedIndex != index)
                {
                    var newTestModel = Tests[index];
                    // Parameters are refreshed before the selection changes, so bindings reacting
                    // to SelectedTest see the updated values.
                    newTestModel.UpdateParameters();
                    SelectedIndex = index;
                    SelectedTest = newTestModel;
                    // Selection changes do not pass through TestStateChanged, so the icons, flags
                    // and advice are refreshed here.
                    UpdateGUI();
                }
            }
        }

        /// <summary>
        /// Does nothing unless StartEnabled was set by UpdateGuiState; states other than READY,
        /// COMPLETED and PAUSED are ignored.
        /// </summary>
        public void Start()
        {
            if (StartEnabled)
            {
                var test = GetSelectedTest();
                if (test != null)
                {
                    switch (test.State)
                    {
                        case TestState.READY:
                        {
                            // The interval is taken from the test before it starts, so the first
                            // Run call uses this test's rate rather than the previous test's.
                            TestInterval = test.UpdateRate.GetValue();
                            test.Start();
                            break;
                        }
                        case TestState.COMPLETED:
                        {
                            // When a rerun would discard stored results, the operator must confirm
                            // with OK; Cancel leaves the test COMPLETED.
                            if (test.DiscardDataOnStart)
                            {
                                var result =
                                    MessageBox.Show(@"Rerunning the test will discard the current results",
                                        @"Rerunning test", MessageBoxButtons.OKCancel);
                                if (result == DialogResult.OK)
                                {
                                    TestInterval = test.UpdateRate.GetValue();
                                    test.Start();
                                }
                            }
                            else
                            {
                                TestInterval = test.UpdateRate.GetValue();
                                test.Start();
                            }

                            break;
                        }
                        // A paused test is resumed with Activate, not Start, keeping the data
                        // collected so far.
                        case TestState.PAUSED:
                        {
                            TestInterval = test.UpdateRate.GetValue();
                            test.Activate();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a running or pending test on by itself (a survey to its next question); any other
        /// test is started as by Start.
        /// </summary>
        public void Advance()
        {
            // The RUNNING and PENDING path ignores the Start, Pause and Accept flags and is gated
            // only by AdvanceEnabled; the fallback to Start still checks StartEnabled.
            if (!AdvanceEnabled) return;
            var test = GetSelectedTest();
            if (test != null && (test.State == TestState.RUNNING || test.State == TestState.PENDING))
                test.Advance();
            else
                Start();
        }

        /// <summary>
        /// Checks neither StartEnabled nor instrument readiness; it only requires a READY test
        /// flagged to start by itself.
        /// </summary>
        public void AutoStart()
        {
            var test = GetSelectedTest();
            if (test != null)
            {
                if (test.State == TestState.READY && test.AutoStart)
                {
                    TestInterval = test.UpdateRate.GetValue();
                    test.Start();
                }
            }
        }

        public void Pause()
        {
            if (PauseEnabled)
            {
                var test = GetSelectedTest();
                if (test != null)
                {
                    test.Pause();
                    // Statistics are shown after the pause request so they cover the run up to
                    // that point.
                    test.DisplayRunStatistics();
                }
            }
        }

        /// <summary>
        /// Requires AbortEnabled; a pending test is only discarded after the operator answers Yes.
        /// </summary>
        public void Abort()
        {
            if (AbortEnabled)
            {
                var test = GetSelectedTest();
                if (test != null)
                {
                    switch (test.State)
                    {
                        case TestState.RUNNING:
                        case TestState.PAUSED:
                        {
                            // Set only for the duration of test.Abort, so only state changes
                            // raised during that call are treated as part of an abort by
                            // TestStateChanged.
                            aborting = true;
                            test.Abort();
                            break;
                        }
                        case TestState.PENDING:
                        {
                            var result =
                                MessageBox.Show(@"This will discard the results from the pending test",
                                    @"Discard data?",
                                    MessageBoxButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                aborting = true;
                                test.Abort();
                            }

                            break;
                        }
                    }

                    // Reset whatever branch ran, including when the operator declined, so later
                    // completions are handled normally.
                    aborting = false;
                }
            }
        }

        /// <summary>
        /// Requires AcceptEnabled, which UpdateGuiState sets only for a PENDING test.
        /// </summary>
        public void Accept()
        {
            if (AcceptEnabled)
            {
                var test = GetSelectedTest();
                test?.Accept();
            }
        }

        /// <summary>
        /// Only acts on a RUNNING selected test; other states leave TestInterval unchanged.
        /// </summary>
        public void Run()
        {
            // The interval is read before being refreshed, so the test runs with the interval just
            // used: with 1000 stored and an UpdateRate now giving 500, Run gets 1000 and the next
            // call uses 500.
            int interval = TestInterval;
            var test = GetSelectedTest();
            if (test != null)
            {
                if (test.State == TestState.RUNNING)
                {
                    TestInterval = test.UpdateRate.GetValue();
                    test.Run(interval);
                }
            }
        }

        /// <summary>
        /// True only while Abort is calling test.Abort; read in the COMPLETED case of
        /// TestStateChanged.
        /// </summary>
        private bool aborting;

        /// <summary>
        /// The change is passed to the sender's view model; the controls follow the selected test.
        /// </summary>
        private void TestStateChanged(object sender, TestState state)
        {
            var test = GetSelectedTest();
            // A mismatch is only logged; the event is still forwarded, and the rest of the
            // handling acts on the selected test.
            if (test != sender) Log.Error("The test running is not the test that has been selected");
            // Forwarded by ID, so a test without a view model in this session is skipped here.
            if (sender is Test changed && tests.TryGetValue(changed.ID, out var viewModel))
                viewModel.TestStateChanged(sender, state);
            // With nothing selected the flags and timer are left untouched.
            if (test == null)
                return;

            // The switch uses the reported state, while the calls below act on the selected test,
            // which may not be the sender.
            switch (state)
            {
                case TestState.PENDING:
                {
                    // A finished run awaiting a decision shows its statistics before the operator
                    // accepts or discards.
                    test.DisplayRunStatistics();
                    TestTimerEnabled = false;
                    LogSelectionAllowed = true;
                    break;
                }
                case TestState.READY:
                case TestState.BLOCKED:
                case TestState.PAUSED:
                {
                    TestTimerEnabled = false;
                    LogSelectionAllowed = true;
                    break;
                }
                case TestState.RUNNING:
                {
                    TestTimerEnabled = true;
                    LogSelectionAllowed = false;
                    break;
                }
                case TestState.COMPLETED:
                {
                    TestTimerEnabled = false;
                    LogSelectionAllowed = true;
                    // An aborted rerun reports COMPLETED again (its earlier result is restored);
                    // only an accepted test runs the post-actions when the protocol is complete,
                    // and moves on to the next test, which may start by itself.
                    if (aborting)
                        break;
                    // Reapplies the title; CreateTitle yields the same text each time.
                    Title = CreateTitle();
                    Log.Debug($"Test state: {test.State} Protocol completed: {ProtocolCompleted}");
                    if (ProtocolCompleted)
                        RunPostActions();
                    // Moves on after every non-abort completion, even when post-actions have just
                    // run; AutoStart then starts the new selection if it is READY and flagged to
                    // start by itself.
                    NextTest();
                    AutoStart();
                    break;
                }
            }

            // Reads the selected test again rather than using the argument, because NextTest or
            // AutoStart may have just changed the selection or its state.
            SelectedTestState = GetSelectedTest().State;
            // Refreshes icons, flags and advice even for states the switch does not handle.
            UpdateGUI();
        }

        /// <summary>
        /// Runs every experiment action in order; a failure is logged and does not stop the
        /// remaining actions.
        /// </summary>
        private void RunPostActions()
        {
            foreach (var action in Experiment.Actions)
            {
                try
                {
                    action.Execute();
                    Log.Status("Post-action [ {0} ] completed", action.Name);
                }
                catch (Exception ex)
                {
                    Log.Error("Post-action [ " + action.Name + " ] failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Icons first, then flags, then advice; UpdateAdvice does not read the flags, so it can
        /// run after them.
        /// </summary>
        private void UpdateGUI()
        {
            UpdateTestList();
            UpdateGuiState();
            UpdateAdvice();
        }

        /// <summary>
        /// Refreshes each view model's icon index from its test's current state.
        /// </summary>
        private void UpdateTestList() => Tests.ForEach((t) => t.UpdateState());
    }
}
