/*
 * Collects yes/no responses from a button, where any latched press after a stimulus counts as
 * perceived. DoRun alternates between two states on successive calls. First it resets the button
 * and stimulates with a new test point. On the next call it reads the latched button and the
 * reaction time, records them in the channel's estimate and updates the channel. Pause leaves
 * DoRun idle until Restart.
 */
using LabBench.Core.Data;
using LabBench.Core.Setup;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation.ResponseTasks
{
    public class YesNoResponse : ResponseAlgorithm
    {
        IButton button;

        [XmlIgnore]
        public override double Gamma { get => 0.0; }

        private InstrumentDescriptor GetButtonDescriptor()
            => new InstrumentDescriptor(TestType, TestID, "Button");


        protected override List<InstrumentDescriptor> GetResponseDevices()
            => new List<InstrumentDescriptor> { GetButtonDescriptor() };

        public override void Validate(ValidationResultCollection result) { }

        protected override void ValidateResponseDevices(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (setup == null)
                throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IButton>(GetButtonDescriptor(), result);
        }

        protected override void InitializeResponseDevices(ExperimentalSetup setup)
            => button = setup.GetInstrument<IButton>(GetButtonDescriptor());

        public override void CollectInstruments(Result result)
        {
            if (AnalogGenerator != null)
                result.AddInstrument("Stimulator", AnalogGenerator.Identity);

            if (SweepSampler != null)
                result.AddInstrument("Sampler", SweepSampler.Identity);

            if (button != null)
                result.AddInstrument("Button", button.Identity);
        }

        protected override void AddResponseDevices() => TestContext.Devices.Add("Button", button);

        /// <summary>
        /// STOPPED matches neither case in DoRun, which then just returns STOPPED.
        /// </summary>
        public override void Pause()
            => State = ResponseState.STOPPED;

        public override void Restart()
            => State = ResponseState.RUNNING;

        protected override void DoStart()
            => State = ResponseState.RUNNING;

        protected override ResponseState DoRun(StimulusChannel channel, double time, object currentResults)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            var estimate = Result.GetEstimate(channel.ID);

            try
            {
                switch (State)
                {
                    case ResponseState.RUNNING:
                        // Clearing the button before the stimulus means the next step sees only
                        // presses that follow it.
                        button.Reset();

                        Stimulate(channel, currentResults);
                        estimate.TestPoint = new Point(time + 1, channel.Intensity, PointStatus.UNKNOWN);

                        State = ResponseState.FINISHED;
                        break;
                    // Unlike the display variant, this step does not wait. The next call records
                    // whatever is latched by then, so no press counts as not perceived.
                    case ResponseState.FINISHED:
                        bool perceived = IsPerceived();

                        double intensity = channel.Intensity;
                        // The button's reaction time is stored with the trial even when no button
                        // was pressed.
                        double reactionTime = button.ReactionTime;

                        estimate.Add(time, intensity, perceived, reactionTime, estimate.Function, CollectResponse());
                        // The estimate is fetched again for the channel update, and it becomes
                        // available when the channel reports completion.
                        channel.Update(perceived, Result.GetEstimate(channel.ID));
                        estimate.Available = channel.Complete;

                        State = ResponseState.RUNNING;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure logs the channel name and flags the estimate, then the cycle
                // restarts at stimulation.
                Log.Error("Estimation failed [ " + ex.Message + " ] for channel [ " + channel.Name + " ]");

                State = ResponseState.RUNNING;
                estimate.Failed = true;

                UpdateFailedStates();
            }

            return State;
        }

        /// <summary>
        /// Any latched button other than BUTTON_NONE counts as perceived.
        /// </summary>
        private bool IsPerceived() => button.LatchedActive != ButtonID.BUTTON_NONE;
    }
}
