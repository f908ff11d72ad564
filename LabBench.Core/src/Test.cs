using System;
using System.Linq;

using LabBench.Interface;
using LabBench.Interface.Validation;
using LabBench.Storage;
using LabBench.Instruments;
using LabBench.Core.Setup;
using LabBench.Core.XmlTools;
using LabBench.Core.Scripting;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LabBench.Core
{
	/// <summary>
	/// Base for protocol tests. The public state moves IDLE -&gt; RUNNING &lt;-&gt; PAUSED, RUNNING
	/// -&gt; PENDING -&gt; IDLE through Start, Pause, Activate, Pending and Accept, and Abort
	/// returns any non-idle state to IDLE. Each transition only happens when the matching Do* hook
	/// returns true; otherwise the state is left unchanged and an error is logged.
	/// </summary>
	public abstract class Test : IIdentifiable
	{
		/// <summary>
		/// This class holds the instructions that comes with the test
		/// </summary>
		public class TestInstructions
		{
			/// <summary>
			/// Default text for the button used to start a test
			/// </summary>
			public static string DefaultStartText
			{
				get { return "Start the test"; }
			}

			private readonly TextEngine _defaultInstruction = new TextEngine("DefaultInstruction");
			private readonly TextEngine _startInstruction = new TextEngine("StartInstruction");
			private readonly CalculatedParameter<string> _instructions = new CalculatedParameter<string>();

			public TestInstructions()
			{
				OverrideResults = true;
				StartInstructionScript = DefaultStartText;
			}

			/// <summary>
			/// The text that label the button used to start a test
			/// </summary>
			[XmlAttribute("start-instruction")]
			public string StartInstructionScript
			{
				get { return _startInstruction.Expression; }
				set { _startInstruction.Expression = value; }
			}

			/// <summary>
			/// Conversion of StartInstructions to a string
			/// </summary>
			[XmlIgnore]
			public string StartInstruction
			{
				get { return _startInstruction.Evaluate(); }
			}

			/// <summary>
			/// A path to the text shown to the user when all dependencies are not satisfied
			/// </summary>
			[XmlAttribute("default-instructions")]
			public string DefaultInstructionsScript { 
				get { return _defaultInstruction.Expression; }
				set { _defaultInstruction.Expression = value; }
			}

			public string DefaultInstructions
			{
				get { return _defaultInstruction.Evaluate(); }
			}
			
			/// <summary>
			/// Defines if the results and instructions of the test is overridden.
			/// </summary>
			[XmlAttribute("override-results")]
			public bool OverrideResults
			{
				get; set;
			}

            /// <summary>
            /// A flag to indicate that instructions is defined in the xml
            /// </summary>
            [XmlIgnore]
            public bool InstructionsDefined
            {
                get { return !string.IsNullOrEmpty(_instructions.Script); }
            }

			/// <summary>
			/// A textual script defining the path and name of instructions to show for this test.
			/// </summary>
			[XmlAttribute("instructions")]
			public string Instructions
			{
				get { return _instructions.Script; }
				set{ _instructions.Script = value; }
			}

	        /// <summary>
			/// Retrieves instructions for this test from the global assets.
			/// </summary>
			/// <returns>the instruction description, null of no instruction is present.</returns>
			/// <param name="blocked">idicates that the test is currently blocked</param>
			public Asset GetInstruction(bool blocked)
			{
				// A blocked test always shows the default instructions, even when test-specific
				// instructions are defined.
				if (blocked)
				{
					if (String.IsNullOrEmpty(DefaultInstructions))
					{
						Log.Error("No default instructions configured");
						return null;
					}

					return RetrieveInstructions(DefaultInstructions);
				}
				if (InstructionsDefined)
				{
					// The instruction script is evaluated each time it is called, so the asset id
					// can depend on the current script state.
					var id = _instructions.Execute("Instructions");
					return RetrieveInstructions(id);
				}
				return RetrieveInstructions(DefaultInstructions);
			}

			private static Asset RetrieveInstructions(string id)
			{
				var am = TestContext.Assets;
				if (am == null || string.IsNullOrEmpty(id) || !am.Exists(id))
				{
					Log.Error("Instructions [ " + id + " ] does not exists in the asset manager");
					return null;
				}

				return am[id];
			}
		}

		public class TestLink
		{
			[XmlAttribute("ID")]
			public string IDScript
			{
				get { return _id.Expression; }
				set { _id.Expression = value; }
			}

			public string ID
			{
				get
				{
					// An ID expression that fails to evaluate gives null, so the link is treated
					// the same as a missing link.
					try
					{
						return _id.Evaluate();
					}
					catch
					{
						return null;
					}
				}
			}

			private readonly TextEngine _id = new TextEngine("ID");
		}

		#region TestProperties

		public class TestProperties 
		{
            /// <summary>
            /// A flag to auto start this test at it's designated time in the protocol
            /// </summary>
            [XmlElement("auto-start")]
			public BooleanValue AutoStart { get; set; }

            /// <summary>
            /// A flag to indicate that result for this test is automatically acceptet. Note that this will not trigger any export events.
            /// </summary>
            [XmlElement("auto-accept")]
			public BooleanValue AutoAccept { get; set; }

            /// <summary>
            /// Tests instructions
            /// </summary>
            [XmlElement("instructions")]
			public TestInstructions Instructions { get; set; }

            /// <summary>
            /// A link to the next test in the protocol
            /// </summary>
            [XmlElement("next")]
			public TestLink Next { get; set; }

            /// <summary>
            /// A link to the previous test in the protocol
            /// </summary>
            [XmlElement("previous")]
			public TestLink Previous { get; set; }
		}

		#endregion
		#region TestTimer

		private readonly TestTimer testTimer = new TestTimer();
		private readonly System.Diagnostics.Stopwatch runningTimer = new System.Diagnostics.Stopwatch();

		#endregion
		#region Internal test state

		/// <summary>
		/// This enum describes the internal test state. It only holds the four states idle, running, paused and pending. 
		/// In addition to this, the enum TestState describes ready, complete and block states. 
		/// </summary>
		protected enum InternalTestState
		{
			IDLE = 0,
			RUNNING = 1,
			PAUSED = 2,
			PENDING = 3
		}
		private InternalTestState _internalState = InternalTestState.IDLE;

		#endregion

		public abstract RateParameter UpdateRate { get; }

		/// <summary>
		/// A property providing the means for start,pause,abort and activate
		/// </summary>
		[XmlIgnore]
		public abstract bool PausePossible { get; }

		/// <summary>
		/// A propety providing the type of test
		/// </summary>
		public abstract TestType TestType { get; }

		/// <summary>
		/// A method used to collect instruments for this object
		/// </summary>
		/// <param name="result"></param>
		public abstract void CollectInstruments(Result result);
		
		/// <summary>
		/// A list of dependencies required by this test. If the list contains elements, the state and result of one or
		/// more test must have been evaluated before this test is valid.
		/// </summary>
		[XmlArray("dependencies")]
		[XmlArrayItem("dependency")]
		public List<TestDependency> Dependencies { get; } = new List<TestDependency>();

        /// <summary>
        /// A static event indicating a change in test state
        /// </summary>
		public static event EventHandler<TestState> StateChanged;

		/// <summary>
		/// A generic event used by TEST to notify changes in results
		/// </summary>
		public event EventHandler<UpdateAction> ResultsUpdated;
		
		/// <summary>
		/// The ID for this test
		/// </summary>
		[XmlAttribute("ID")]
		public string ID { get; set; }
		
		/// <summary>
		/// The name for this test
		/// </summary>
		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// All the test properties
		/// </summary>
		[XmlElement("properties")]
		public TestProperties Properties { get; set; }
		
		/// <summary>
		/// The condition needed to run this test. If this is specified, the protocol must satisfy this condition
		/// before the test can be evaluated. If the condition is not satisfied, the test will not exists in the 
		/// protocol.
		/// </summary>
		[XmlElement("condition")]
		public Condition Condition { get; set; }
		
		/// <summary>
		/// Defines that this test will start automatically when reached during the protocol execution
		/// </summary>
		[XmlIgnore]
		public bool AutoStart
		{
			get { return Properties?.AutoStart != null && Properties.AutoStart.Value; }
		}
		
		/// <summary>
		/// Defines that the test will automatically be accepted. However, any inclusion criteria will still apply.
		/// NOTE: The results will never be persisted and must be handled explicitly if persist is needed.
		/// </summary>
		[XmlIgnore]
		public bool AutoAccept
		{
			get { return Properties?.AutoAccept != null && Properties.AutoAccept.Value; }
		}
		
		/// <summary>
		/// Define if instructions are shown for the test or not
		/// </summary>
		[XmlIgnore]
		public bool InstructionsEnabled
		{
			get { return Properties?.Instructions != null; }
		}
		
		/// <summary>
		/// Retrieves instructions for this test from the global assets.
		/// </summary>
		public Asset GetInstruction()
		{
			return Properties?.Instructions?.GetInstruction(State == TestState.BLOCKED);
		}
		
		/// <summary>
		/// Defines if the instructions for this test have the capablities to show results
		/// </summary>
		public bool InstructionsOverrrideResults
		{
			get
			{
				if (Properties == null)
					return false;
				if (Properties.Instructions == null)
					return false;
				return Properties.Instructions.OverrideResults;
			}
		}
		
		/// <summary>
		/// The text written on the start button for a test session
		/// </summary>
		public string InstructionsStartButtonText
		{
			get
			{
				if (Properties == null)
					return TestInstructions.DefaultStartText;
				if (Properties.Instructions == null)
					return TestInstructions.DefaultStartText;
				return Properties.Instructions.StartInstruction;
			}
		}
		
		/// <summary>
		/// Defines the next test.
		/// </summary>
		[XmlIgnore]
		public string Next
		{
			get
			{
				if (Properties == null)
					return null;
				if (Properties.Next == null)
					return null;
				return Properties.Next.ID;
			}
		}
		
		/// <summary>
		/// Defines the previous test.
		/// </summary>
		[XmlIgnore]
		public string Previous
		{
			get
			{
				if (Properties == null)
					return null;
				if (Properties.Previous == null)
					return null;
				return Properties.Previous.ID;
			}
		}
		
		/// <summary>
		/// A link to the session
		/// </summary>
		[XmlIgnore]
		public Session Session { get; set; }

		/// <summary>
		/// Retrieves the current test state
		/// </summary>
		[XmlIgnore]
		public TestState State
		{
			// Only IDLE is split further. Blocked and Excluded both come from the same dependency
			// and condition checks, so an idle blocked test reports EXCLUDED when its dependencies
			// are met but its condition fails, and BLOCKED when a dependency is not completed.
			get
			{
				var state = TestState.BLOCKED;

                switch (_internalState)
                {
                    case InternalTestState.IDLE:
                        // Reading Session[ID] here needs Session to be set, so State cannot be
                        // read before InitializeExperimentalSetup has run.
                        if (!Blocked)
                            state = Session[ID].Completed ? TestState.COMPLETED : TestState.READY;
                        else
                        {
                            if (!Excluded)
                                state = TestState.BLOCKED;
                            else
                                state = TestState.EXCLUDED;
                        }
                        break;
                    case InternalTestState.RUNNING:
                        state = TestState.RUNNING;
                        break;
                    case InternalTestState.PAUSED:
                        state = TestState.PAUSED;
                        break;
                    case InternalTestState.PENDING:
                        state = TestState.PENDING;
                        break;
                }
                return state;
			}
		}

		private InternalTestState InternalState
		{
			get { return _internalState; }
			set
			{
				// StateChanged is static and carries the public State, not the internal one. It
				// fires only on a real change, so setting the same value twice raises no event.
				if (_internalState != value)
				{
					_internalState = value;
					StateChanged?.Invoke(this, State);
				}
			}
		}

        /// <summary>
        /// Retrieves the current running iteration.
        /// </summary>
		[XmlIgnore]
        public int Iteration => _iteration;

		private int _iteration;
		
		/// <summary>
		/// Increments the current iteration
		/// </summary>
		public void NextIteration()
		{
			_iteration++;
		}

        /// <summary>
        /// defines whether a new run should clear all existing datapoint in the corresponding result set
        /// </summary>
        public virtual bool DiscardDataOnStart
		{
			get { return true; }
		}

        private bool IsDependenciesSatisfied()
		{
			// With no dependencies this is expected to be true, assuming And behaves like All, so
			// a test without dependencies is never blocked by them.
			return Dependencies.And(d => Session[d.ID].Completed);
		}

		private bool IsConditionSatisfied()
		{
            if (Condition == null)
				return true;

			return Condition.Evaluate();
		}

		/// <summary>
		///  A property that is true when the test is in the blocked state
		/// </summary>
		public bool Blocked
		{
			get
			{
				if (!IsDependenciesSatisfied())
					return true;

				return !IsConditionSatisfied();
			}
		}

        /// <summary>
        ///  Used to format a reason why this test is blocked.
        /// </summary>
        public string GetBlockReason()
		{
			var reason = new System.Text.StringBuilder();
			if (!(IsDependenciesSatisfied()))
			{
				// names is non-empty here because at least one dependency is incomplete, so
				// names[0] cannot go out of range.
				var names = Dependencies.Where(d => !Session[d.ID].Completed).Select(d => d.Name).ToArray();
				if (names.Length > 1)
					reason.Append("Please run tests [ " + String.Join(", ", names) + " ] first");
				else
					reason.Append("Please run test [ " + names[0] + " ] first");
			}
			else if (!(IsConditionSatisfied()))
			{
                reason.Append(Condition.FormatHelp());
			}
			return reason.ToString();
		}

        /// <summary>
        ///  A property that is true when the test is in excluded state
        /// </summary>
        public bool Excluded
		{
			get
			{
				if (!IsDependenciesSatisfied())
					return false;

				return !IsConditionSatisfied();
			}
		}
		
		/// <summary>
		/// Used to format a reason why this test is excluded.
		/// </summary>
		public string GetExclusionReason()
		{
			if (State != TestState.EXCLUDED)
				return "";

			if (Condition == null)
				return "";

			return Condition.FormatHelp();
		}
		
		/// <summary>
		/// Updates test parameters. This functionality does not change the condition and dependency evaluation
		/// which is must still be checked separately
		/// </summary>
		public void UpdateParameters()
		{
			// Parameters are refreshed only while idle, so values are not changed under a test
			// that is running, paused or pending.
			if (State == TestState.READY ||
				State == TestState.COMPLETED)
			{
				DoUpdateParameters();
			}
		}

		protected virtual void DoUpdateParameters()
		{
		}
		
		/// <summary>
		/// Starts a test
		/// </summary>
		/// <exception cref="System.InvalidOperationException">thrown when the test is not in idle state</exception>
		public void Start()
		{
			// The state check comes first so that DoStart is never called on a test that is
			// already active.
			if (InternalState != InternalTestState.IDLE)
				throw new System.InvalidOperationException(String.Format("Attempted to start the test [ {0} ] while it was in state [ {1} ]", ID, InternalState));

			if (DoStart())
			{
				InternalState = InternalTestState.RUNNING;
				Log.Status("Test [{0}] started.", Name);
				// Both timers are restarted only after a successful start. testTimer keeps
				// per-cycle times and runningTimer measures total time until Pending stops it.
				testTimer.Restart();
				runningTimer.Restart();
				NotifyResultsUpdated(UpdateAction.STARTED);
			}
			else
				Log.Error("Failed to start test [ " + ID + ":" + Name + " ]");
		}

		/// <summary>
		/// Advances the test from the current test iteration state to the next test state. This method can be used 
		/// when it is desirable to bypass the normal control circuit, which is normally triggered by run.
		/// </summary>
		public virtual void Advance()
		{
			
		}
		
		/// <summary>
		/// Aborts a test
		/// </summary>
		/// <exception cref="System.InvalidOperationException">thrown when the test is not in either running, paused
		///  and pending state</exception>
		public void Abort()
		{
			if ((InternalState != InternalTestState.PENDING) && (InternalState != InternalTestState.RUNNING) &&
			    InternalState != InternalTestState.PAUSED)
				throw new System.InvalidOperationException(String.Format("Attempted to abort the test [ {0} ] while it was in state [ {1} ]", ID, InternalState));

			if (DoAbort())
			{
				// The context is cleared and results discarded before the state returns to IDLE,
				// so STATE and ABORTED listeners see a test with no current context.
				TestContext.Current = null;
				Session.Discard(this);
				InternalState = InternalTestState.IDLE;
				Log.Status("Test [{0}] aborted.", Name);
				NotifyResultsUpdated(UpdateAction.ABORTED);
			}
			else
				Log.Error("Failed to abort test [ " + ID + ":" + Name + " ]"); 
		}
		
		/// <summary>
		/// Pauses a running test
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Attempted to pause a test that was not running</exception>
		public void Pause()
		{
			if (InternalState != InternalTestState.RUNNING)
				throw new System.InvalidOperationException(String.Format("Attempted to pause the test [ {0} ] while it was in state [ {1} ]", ID, InternalState));

			if (DoPause())
			{
				Log.Status("Test [{0}] paused.", Name);
				InternalState = InternalTestState.PAUSED;
				NotifyResultsUpdated(UpdateAction.PAUSED);
			}
			else
				Log.Error("Failed to pause test [ " + ID + ":" + Name + " ]");

		}
		
		/// <summary>
		/// Activates and continues the test after it has been paused
		/// </summary>
		/// <exception cref="System.InvalidOperationException">thrown when the test is not in paused state</exception>
		public void Activate()
		{
			if (InternalState != InternalTestState.PAUSED)
                throw new System.InvalidOperationException(String.Format("Attempted to activate the test [ {0} ] while it was in state [ {1} ]", ID, InternalState));

            if (DoActivate())
            {
                Log.Status("Test [{0}] restarted.", Name);
                InternalState = InternalTestState.RUNNING;
                NotifyResultsUpdated(UpdateAction.ACTIVATED);
            }
            else
                Log.Error("Failed to activate test [ " + ID + ":" + Name + " ]");
        }
		
		/// <summary>
		/// Accepts a test
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when the test is in wrong state</exception>
		public void Accept()
		{
			if (_internalState!=InternalTestState.PENDING)
                throw new InvalidOperationException(String.Format("Attempted to accept the test [ {0} ] while it was in state [ {1} ]", ID, InternalState));
			
			if (DoAccept())
			{
                TestContext.Current = null;
                Log.Status("Test[" + Name + "] completed");

                var result = Session[ID];
                // runningTimer was stopped in Pending, so the running time excludes the time spent
                // waiting for acceptance. For example, 12345 ms is stored as 12.345 s.
                result.RunningTime = runningTimer.ElapsedMilliseconds / 1000.0;
                // Results are saved and logged before the state returns to IDLE. As a result, when
                // StateChanged fires, Session[ID].Completed already decides whether the test shows
                // READY or COMPLETED.
                Session.Save();

                LogResults();
                InternalState = InternalTestState.IDLE;
				NotifyResultsUpdated(UpdateAction.ACCEPTED);
			}
			else
				Log.Error("Failed to accept test [ " + ID + ":" + Name + " ]");
			
		}

		/// <summary>
		/// Called by derived tests when a run finishes. With AutoAccept set, Accept runs right away
		/// inside this call, after the PENDING notification has been raised.
		/// </summary>
		protected void Pending()
		{
			InternalState = InternalTestState.PENDING;
			runningTimer.Stop();
			NotifyResultsUpdated(UpdateAction.PENDING);
			if (AutoAccept)
				Accept();
		}
		
		/// <summary>
		/// Runs the test. As this method is called repeatedly while the test is runnning, it must return as fast as 
		/// posisble.
		/// </summary>
		/// <param name="interval"></param>
		public void Run(double interval)
		{
			// Run is called on every update tick. Ticks that arrive while the test is not running
			// are ignored.
			if (InternalState != InternalTestState.RUNNING)
				return;

			testTimer.Tic();
			DoRun();
			testTimer.Toc(interval);

			// DoRun may itself call Pending and leave RUNNING. In that case the RUNNING update is
			// skipped so it does not follow the PENDING notification.
			if (InternalState == InternalTestState.RUNNING)
				NotifyResultsUpdated(UpdateAction.RUNNING);
		}
		
		/// <summary>
		/// Displays some simple run statistics in the debug window
		/// </summary>
		public void DisplayRunStatistics()
		{
			testTimer.DisplayRunStatistics(Name);
		}

		/// <summary>
		/// Initialize the test with experimental setup objects. Picks up and assignes any instruments, stimulators and receptors
		/// required by the test from the setup by the DoInitExerimentalSetup method
		/// </summary>
		/// <param name="setup">an experimental setup holding references to all instruments, receptors and stimulators</param>
		/// <param name="session">The current session</param>
        public void InitializeExperimentalSetup(ExperimentalSetup setup, Session session)
        {
            // Dependencies need the session so they can resolve their own results. Session must be
            // set before the derived setup hook runs.
            Dependencies?.ForEach(d => d.Session = session);
            Session = session;
            DoInitializationExperimentalSetup(setup, session);
        }

		/// <summary>
		/// Evaluate a protocol using a validation result container keeping track of all errors resulting from the
		/// evaluation. 
		/// </summary>
		/// <param name="result">result container to keep the validation result</param>
		/// <param name="protocol">the protocol to validate.</param>
		public void Validate(ValidationResultCollection result, Protocol protocol)
		{
			result.Enter("Test Element");
			
			// Without an ID no context can be pushed, so validation stops here and Leave is called
			// to keep Enter and Leave balanced.
			if (String.IsNullOrEmpty(ID))
			{
				result.Error(ErrorGroup.ELEMENT, TestError.IdentifierIsMissing, "Test does not have an ID");
				result.Leave();
				return;
			}
			
			result.Push(ID);

			if (String.IsNullOrEmpty(Name))
				result.Error(ErrorGroup.ELEMENT, TestError.NameIsMissing, "Test [" + ID + "] does not have a name");

			if (Dependencies != null)
				foreach (var d in Dependencies)
					if (!protocol.Tests.Any(t => t.ID == d.ID))
						result.Error(ErrorGroup.ELEMENT, TestError.DependencyDoesNotExists, "Dependency [ " + d.ID + " ] in test [ " + ID + " ] does not exists in protocol");

            Condition?.Validate(result, ID);

            DoValidation(result, protocol);
			result.Leave();
		}
		
		#region abstract methods
		
        public abstract Result CreateResult();
		protected abstract bool DoStart();
		protected abstract bool DoAbort();
		protected abstract bool DoPause();
		protected abstract bool DoActivate();
		protected abstract bool DoAccept();
		protected abstract void LogResults();
		protected abstract void DoRun();

        /// <summary>
        /// A complete list of all instruments, receptors and meta needed to run this test. The list does not necessarily need
        /// to be up to date. It is used during the protocol validation phase to create an overview of the required/optional
        /// devices needed for the entire protocol.
        /// </summary>
        /// <returns></returns>
        public abstract List<InstrumentDescriptor> GetRequiredDevices();

		protected abstract void DoInitializationExperimentalSetup(ExperimentalSetup setup, Session session);

		protected abstract void DoValidation(ValidationResultCollection result, Protocol protocol);
			
		/// <summary>
		/// Validation method to be implemented by derived classes.
		/// </summary>
		/// <param name="result">result container to keep track of errors resulting from the validation</param>
		/// <param name="setup">The experimental setup object to validate.</param>
		public abstract void ValidateExperimentalSetup(ValidationResultCollection result, ExperimentalSetup setup);
		#endregion
		
		protected void NotifyResultsUpdated(UpdateAction action)
		{
			ResultsUpdated?.Invoke(this, action);
		}

		public override string ToString()
		{
			// Formats as, for example, "$T1 [State: READY]". Reading State needs Session to be
			// set.
			return String.Format("${0} [State: {1}]", ID, State);
		}
	}
}
