/*
 * Runs a cold pressor measurement as a polled state machine driven by one response button. DoStart
 * gets the result from the session, resets the stopwatch and enters PENDING. DoRun is then called
 * repeatedly. A press moves PENDING to READY, and releasing the button starts the clock. Later
 * presses record PDT and/or PTT as seconds since that release. The result and _button fields are
 * shared by DoStart, DoRun and DoAccept, so DoInitializationExperimentalSetup and DoStart must run
 * before DoRun. Going past TimeLimit ends the run and marks the subject as a non-responder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LabBench.Interface.Validation;
using ButtonID = LabBench.Interface.ButtonID;
using IButton = LabBench.Interface.IButton;
using LabBench.Interface;
using LabBench.Core.Setup;
using System.Xml.Serialization;


namespace LabBench.Core.Tests.Psychophysics.ColdPresser
{
    public class ColdPressorTest : Test
    {

        /// <summary>
        /// Each read returns a new deterministic rate parameter with the value 50.
        /// </summary>
        public override RateParameter UpdateRate => new DeterministicRateParameter()
        {
            Parameter = 50
        };

        [XmlAttribute("subject-controlled")]
        public bool SubjectControlled { get; set; }

        [XmlAttribute("measurement")]
        public PainThresholdMeasurement Measurement { get; set; }


        [XmlAttribute("time-limit")]
        public double TimeLimit { get; set; }

        [XmlAttribute("button")]
        public ButtonID ResponseButton { get; set; }

        /// <summary>
        /// Current stage of the state machine; it is set only by DoStart and DoRun.
        /// </summary>
        [XmlIgnore]
        public ColdPressorState ColdPressorState { get; private set; }

        /// <summary>
        /// Stopped and reset while waiting, and restarted on the release in READY, so Time counts
        /// from that release.
        /// </summary>
        private readonly Stopwatch watch = new Stopwatch();

        [XmlIgnore]
        public double Time { get; private set; }

        public override bool PausePossible => false;

        /// <summary>
        /// The same "Button" descriptor is used to declare, validate and look up the device, so all
        /// three refer to one instrument.
        /// </summary>
        private InstrumentDescriptor GetInstrumentDescriptor() => new InstrumentDescriptor(TestType, ID, "Button");

        public override List<InstrumentDescriptor> GetRequiredDevices() => new List<InstrumentDescriptor> { GetInstrumentDescriptor() };

        protected override void DoInitializationExperimentalSetup(ExperimentalSetup setup, Session session)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            if ( setup == null)
                throw new ArgumentNullException("setup");

            // _button stays null until this runs; CollectInstruments and DoRun both dereference
            // it.
            _button = setup.GetInstrument<IButton>(GetInstrumentDescriptor());
        }

        public override void ValidateExperimentalSetup(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (setup == null)
                throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IButton>(GetInstrumentDescriptor(), result);

        }

        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (protocol == null)
                throw new ArgumentNullException("protocol");

            if (protocol.Tests == null)
                throw new ArgumentNullException("Tests in protocol is null");
        }

        public override TestType TestType => TestType.PSYCHOPHYSICS_COLD_PRESSOR;

        public override Result CreateResult() => ColdPressorResult.Create(this);

        protected override bool DoActivate() => true;

        protected override bool DoPause() => true;

        public override void CollectInstruments(Result result)
        {
            result.AddInstrument("Button", _button.Identity);
        }

        protected override bool DoStart()
        {
            // The `as` cast gives null if the session returns a result of another type.
            result = Session.Initialize(this) as ColdPressorResult;
            // Stopping and resetting keeps Time at 0 until the release, so the time limit cannot
            // trigger while the subject is getting ready.
            watch.Stop();
            watch.Reset();
            ColdPressorState = ColdPressorState.PENDING;
            Log.Debug(string.Format("ColdPressor: Started, {0} State: {1}", Measurement, ColdPressorState));
            return true;
        }

        /// <summary>
        /// ElapsedMilliseconds is whole milliseconds, so 12345 ms becomes 12.345 s.
        /// </summary>
        private double CalculateTime() => watch.ElapsedMilliseconds / 1000.0;

        protected override void DoRun()
        {
            Time = CalculateTime();

            // The limit is checked before the state switch and applies in every state. For
            // example, with TimeLimit 120 a Time of 120.001 takes the else branch.
            if (Time <= TimeLimit)
            {
                switch (ColdPressorState)
                {
                    case ColdPressorState.PENDING:
                        // A press of the configured button arms the measurement; any other button
                        // is ignored.
                        if (_button.Active == ResponseButton)
                        {
                            ColdPressorState = ColdPressorState.READY;
                            Log.Debug("ColdPressor: PENDING => READY");
                        }
                        break;

                    case ColdPressorState.READY:
                        // Timing starts on release, not on the arming press.
                        if (_button.Active == ButtonID.BUTTON_NONE)
                        {
                            _button.Reset();

                            watch.Restart();

                            // In PTT-only mode PDT is set to 0 instead of staying NaN, so the
                            // exported PDT reads 0.
                            if ( Measurement == PainThresholdMeasurement.PTT)
                            {
                                ColdPressorState= ColdPressorState.PTT;
                                result.PDT = 0;
                                Log.Debug("ColdPressor: READY => PTT");
                            }
                            else
                            {
                                ColdPressorState= ColdPressorState.PDT;
                                Log.Debug("ColdPressor: READY=> PDT");
                            }
                        }
                        break;

                    case ColdPressorState.PDT:
                        // The NaN check lets PDT be recorded only once.
                        if (double.IsNaN(result.PDT) && _button.Active == ResponseButton)
                        {
                            result.PDT = Time;

                            // A PDT-only measurement ends at this press. Otherwise the test waits
                            // for a release before it listens for PTT.
                            if ( Measurement == PainThresholdMeasurement.PDT)
                            {
                                ColdPressorState = ColdPressorState.COMPLETED;
                                result.Responder = true;
                                Pending();
                                Log.Debug(string.Format("ColdPressor: PDT => COMPLETED [PDT: {0}]", result.PDT));
                            }
                            else
                            {
                                ColdPressorState = ColdPressorState.PDT_COMPLETE;
                                Log.Debug(string.Format("ColdPressor: PDT => PDT_COMPLETE [PDT: {0}]", result.PDT));
                            }

                        }
                        break;

                    case ColdPressorState.PDT_COMPLETE:
                        // Requiring a release first stops the press that recorded PDT from also
                        // recording PTT while it is held.
                        if ( _button.Active == ButtonID.BUTTON_NONE)
                        {
                            ColdPressorState = ColdPressorState.PTT;

                            Log.Debug("ColdPressor: PDT_COMPLETE => PTT");
                        }
                        break;

                    case ColdPressorState.PTT:
                        if ( double.IsNaN(result.PTT) && _button.Active == ResponseButton)
                        {
                            ColdPressorState = ColdPressorState.COMPLETED;
                            // PTT is timed from the same release as PDT, so PDT 8.2 s followed by
                            // a press at 45.0 s gives PTT 45.0, not 36.8.
                            result.PTT = Time;
                            result.Responder = true;
                            Pending();
                            Log.Debug("ColdPressor: PTT => COMPLETED");
                        }
                        break;
                }
            }
            else
            {
                // PDT and PTT keep any value already recorded, or NaN if none was.
                ColdPressorState = ColdPressorState.COMPLETED;
                result.Responder = false;
                Pending();
                Log.Debug("Time Limit Exceeded");
            }
        }


        protected override bool DoAbort()
        {
            watch.Stop();
            return true;
        }

        protected override bool DoAccept()
        {
            // Accepting is what sets the serialized completed flag; this class never changes
            // FailedValue from its initial false.
            result.CompletedValue = true;
            return true;
        }


        ColdPressorResult result;

        protected override void LogResults()
        {
        }

        IButton _button;
    }
}
