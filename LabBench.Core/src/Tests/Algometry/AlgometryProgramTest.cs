/*
 * Drives one algometer run for a pressure test. DoStart loads the subclass's program onto the
 * primary and secondary channels and starts stimulation. DoRun then feeds each status update to
 * OnStatusUpdated, which records samples into the result and ends the test through Pending or
 * Abort. The initializing flag links the start to the update handling: DoStart sets it, and the
 * first update with no stop condition clears it. DoAbort stops the stimulation and DoAccept marks
 * the result completed.
 */
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry
{
    /// <summary>
    /// Runs the pressure program of a subclass on the primary cuff, or on both cuffs, while the VAS
    /// is recorded throughout. The test ends when the program has run to its end, or when the
    /// algometer stops by the subclass's stop criterion (by default the subject's stop button).
    /// </summary>
    public abstract class AlgometryProgramTest<TResult> : AlgometryTest where TResult : AlgometryResult
    {
        public override RateParameter UpdateRate
        {
            get => new DeterministicRateParameter()
            {
                Parameter = 50
            };
        }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }
        private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

        /// <summary>
        /// The script runs on every read. A value of 1 makes Channels[0] the primary cuff, and any
        /// other value, such as 2 or 0, makes Channels[1] primary.
        /// </summary>
        [XmlIgnore]
        public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

        /// <summary>
        /// Fixed default that subclasses may override, as the stimulus-response test does with a
        /// script.
        /// </summary>
        public override double MaximalPressure => 100.0;

        protected TResult result;
        /// <summary>
        /// True from a successful start until the first update whose stop condition is NONE. While
        /// it is set, an update with any stop condition is recorded as a sample instead of ending
        /// or aborting the test.
        /// </summary>
        private bool initializing;

        public abstract List<Instruction> CreateProgram();

        protected virtual AlgometerStopCriterion StopCriterion => AlgometerStopCriterion.PAIN_DETECTION_THRESHOLD;

        /// <summary>
        /// The stop conditions that end the test normally; any other one aborts it.
        /// </summary>
        protected virtual bool IsValidStopCondition(IAlgometerStatus status) =>
            status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE ||
            status.StopCondition == AlgometerStopCondition.PAIN_DETECTION_THRESHOLD;

        /// <summary>
        /// Only null checks are made, and nothing is added to the collection; the parameter named
        /// result shadows the field of the same name.
        /// </summary>
        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));
            if (protocol == null)
                throw new ArgumentNullException(nameof(protocol));
            if (protocol.Tests == null)
                throw new ArgumentNullException("Tests in protocol is null");
        }

        protected override bool DoStart()
        {
            result = Session.Initialize(this) as TResult;
            bool started = false;
            try
            {
                // PrimaryChannel is evaluated by its script on each of these two reads.
                IPressureChannel primary = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
                IPressureChannel secondary = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];
                primary.SetStimulus(1, CreateProgram());
                // The secondary channel always gets a program: an empty list when SecondCuff is
                // false, otherwise a second call to CreateProgram, which reruns the subclass's
                // scripts.
                secondary.SetStimulus(1, SecondCuff ? CreateProgram() : new List<Instruction>());

                Algometer.Ping = true;
                Algometer.StartStimulation(StopCriterion, false);
                initializing = true;
                started = true;
            }
            catch (Exception ex)
            {
                // Any failure while programming or starting the algometer is logged, and the start
                // reports false.
                Log.Error(ex.Message);
            }
            return started;
        }

        protected void OnStatusUpdated(IAlgometerStatus status)
        {
            if (State == TestState.RUNNING)
            {
                // Example: the first update after the start reports a stop condition, and since
                // initializing is still true its actual pressures are recorded. The next update
                // with NONE is also recorded and clears the flag, so later stop conditions are
                // judged by IsValidStopCondition.
                if (status.StopCondition == AlgometerStopCondition.NONE || initializing)
                {
                    double P1 = PrimaryChannel == 1 ? status.ActualPressure[0] : status.ActualPressure[1];
                    double P2 = PrimaryChannel == 1 ? status.ActualPressure[1] : status.ActualPressure[0];
                    result.Add(P1, P2, status.VasScore);
                    if (status.StopCondition == AlgometerStopCondition.NONE)
                    {
                        initializing = false;
                    }
                }
                else if (IsValidStopCondition(status) && !initializing)
                {
                    // The final sample is appended so that the thresholds read the stop point.
                    double P1 = PrimaryChannel == 1 ? status.FinalPressure[0] : status.FinalPressure[1];
                    double P2 = PrimaryChannel == 1 ? status.FinalPressure[1] : status.FinalPressure[0];
                    result.Add(P1, P2, status.FinalVasScore);
                    Pending();
                }
                else
                {
                    // Updates are stopped before the test is aborted.
                    Algometer.StopUpdates();
                    Abort();
                }
            }
        }

        protected override void DoRun()
        {
            foreach (IAlgometerStatus update in Algometer.GetUpdates())
            {
                OnStatusUpdated(update);
            }
        }

        /// <summary>
        /// Returns true even when stopping the stimulation throws; the error is only logged.
        /// </summary>
        protected override bool DoAbort()
        {
            try
            {
                Algometer.StopStimulation();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return true;
        }

        protected override bool DoAccept()
        {
            result.CompletedValue = true;
            return true;
        }
    }
}
