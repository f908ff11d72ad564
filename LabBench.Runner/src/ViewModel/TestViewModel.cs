/*
 * Base for per-test view models: it holds a test's display name, state, icon index and instruction
 * asset for binding, and leaves test-specific display to subclasses. Results updates from the test
 * are first used to resync State and then dispatched to one abstract hook per update kind. State
 * is also pushed in by SessionViewModel through TestStateChanged, and Start is routed back to the
 * session so its StartEnabled gate applies.
 */
using System;
using LabBench.Core;
using LabBench.Interface;

namespace LabBench.Runner.ViewModel
{
    using static Log;

    public abstract class TestViewModel : ViewModelBase
    {
        private string name = "";

        private int imageIndex;

        public int ImageIndex
        {
            get => imageIndex;
            set => SetProperty(ref imageIndex, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private Asset _instruction;

        public bool InstructionEnabled => Test.InstructionsEnabled;

        public Asset Instruction
        {
            get => _instruction;
            private set => SetProperty(ref _instruction, value);
        }

        private string _instructionStartText = null;

        public string InstructionStartText
        {
            get => _instructionStartText;
            set => SetProperty(ref _instructionStartText, value);
        }

        /// <summary>
        /// Set only in the constructor; Focus does not refresh it.
        /// </summary>
        public bool InstructionsOverrideResults { get; private set; }

        private TestState _state;

        public TestState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        private readonly SessionViewModel sessionModel;

        /// <summary>
        /// Subscribes to ResultsUpdated before reading state, and loads instruction data only when
        /// the test has instructions enabled.
        /// </summary>
        public TestViewModel(Core.Test test, SessionViewModel sessionModel)
        {
            this.sessionModel = sessionModel;
            Test = test;
            Test.ResultsUpdated += OnResultsUpdated;
            UpdateState();
            Name = Test.Name;
            State = Test.State;
            if (test.InstructionsEnabled)
            {
                Instruction = test.GetInstruction();
                InstructionsOverrideResults = test.InstructionsOverrrideResults;
                InstructionStartText = test.InstructionsStartButtonText;
            }
        }

        /// <summary>
        /// The icon index is the numeric value of TestState, so the image list order must follow
        /// the enum order.
        /// </summary>
        internal void UpdateState() => ImageIndex = (int) Test.State;

        public Core.Test Test { get; private set; }

        /// <summary>
        /// Refreshes State and the instruction asset from the test before calling the subclass's
        /// DoFocus.
        /// </summary>
        public void Focus()
        {
            State = Test.State;
            if (Test.InstructionsEnabled)
            {
                Instruction = Test.GetInstruction();
                InstructionStartText = Test.InstructionsStartButtonText;
            }

            DoFocus();
        }

        /// <summary>
        /// Starts whichever test is selected in the session, which may not be this one.
        /// </summary>
        public void Start() => sessionModel.Start();

        /// <summary>
        /// Ignores changes from any test whose ID differs from this view model's test.
        /// </summary>
        public void TestStateChanged(object sender, TestState state)
        {
            if (sender is Core.Test test)
            {
                if (Test.ID == test.ID)
                {
                    State = state;
                    Debug($"Test [ {Test.ID} ] changed state to [ {state} ]");
                }
            }
        }

        internal void UpdateParameters() => Test.UpdateParameters();

        private void OnResultsUpdated(object sender, UpdateAction action)
        {
            // Resyncs State first when it has drifted from the test, so hooks see the current
            // state; the resync is filtered by ID like any state change.
            if (_state != Test.State)
                TestStateChanged(sender, Test.State);
            if (sender is Core.Test test)
            {
                if (Test.ID == test.ID)
                {
                    switch (action)
                    {
                        case UpdateAction.ABORTED:
                            OnAborted();
                            break;
                        case UpdateAction.ACCEPTED:
                            OnAccepted();
                            break;
                        case UpdateAction.ACTIVATED:
                            OnRestarted();
                            break;
                        case UpdateAction.PAUSED:
                            OnPaused();
                            break;
                        case UpdateAction.PENDING:
                            OnPending();
                            break;
                        case UpdateAction.RUNNING:
                            OnRun();
                            break;
                        case UpdateAction.STARTED:
                            OnStarted();
                            break;
                    }
                }
            }
        }

        protected abstract void DoFocus();
        protected abstract void OnAborted();
        protected abstract void OnAccepted();
        protected abstract void OnRestarted();
        protected abstract void OnPaused();
        protected abstract void OnPending();
        protected abstract void OnRun();
        protected abstract void OnStarted();

        /// <summary>
        /// Returns the test as T, or null when it is another test type.
        /// </summary>
        protected T Convert<T>() where T : Core.Test => Test is T ? Test as T : default(T);
    }
}
