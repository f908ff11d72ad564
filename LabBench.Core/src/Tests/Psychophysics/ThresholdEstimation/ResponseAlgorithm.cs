/*
 * Base for the response side of a threshold estimation test. It owns the analog stimulator and the
 * optional sweep sampler, while subclasses supply the response devices and the per-tick logic.
 * Initialize must be called first to look up instruments by descriptor. Start then stores the
 * ThresholdResult and channel list, starts sampling if configured and calls DoStart. Run
 * initializes each stimulus channel on its first call and hands off to DoRun, which subclasses
 * build on Stimulate, CollectResponse and UpdateFailedStates. Stop halts sampling, calls DoStop
 * and sets State back to STOPPED.
 */
using LabBench.Interface;
using LabBench.Interface.Stimuli;
using LabBench.Core.Setup;
using LabBench.Core.Data;
using LabBench.Export;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    public abstract class ResponseAlgorithm
    {

        [XmlIgnore]
        public static TestType TestType => TestType.PSYCHOPHYSICS_THRESHOLD_ESTIMATION;

        [XmlIgnore]
        public abstract double Gamma { get; }

        [XmlAttribute("stimulus-update-rate")]
        public int StimulusUpdateRate { get; set; } = 100000;


        /// <summary>
        /// Sampling is switched on only by the presence of a sampling element.
        /// </summary>
        [XmlIgnore]
        public bool SampleAppliedVoltage => (SamplingConfiguration != null);

        [XmlElement("sampling")]
        public SamplingConfiguration SamplingConfiguration { get; set; }

        public InstrumentDescriptor GetStimulatorDescriptor() => new InstrumentDescriptor(TestType, TestID, "Stimulator");

        /// <summary>
        /// Built with the SampleAppliedVoltage flag, and listed as required only when that flag is
        /// true.
        /// </summary>
        public InstrumentDescriptor GetSamplerDescriptor() => new InstrumentDescriptor(TestType, TestID, "SweepSampler", SampleAppliedVoltage);

        public List<InstrumentDescriptor> GetRequiredDevices()
        {
            List<InstrumentDescriptor> instruments = new List<InstrumentDescriptor>() { GetStimulatorDescriptor() };

            if (SampleAppliedVoltage == true)
            {
                instruments.Add(GetSamplerDescriptor());
            }

            // Response devices come after the stimulator and the optional sampler.
            instruments.AddRange(GetResponseDevices());
            return instruments;
        }

        protected abstract List<InstrumentDescriptor> GetResponseDevices();

        public abstract void Validate(ValidationResultCollection result);
        public void Validate(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (setup == null)
                throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IAnalogGenerator>(GetStimulatorDescriptor(), result);
            // The sampler is validated even without sampling; its descriptor carries the flag
            // saying whether sampling is in use.
            setup.ValidateInstrument<ISweepSampler>(GetSamplerDescriptor(), result);
            ValidateResponseDevices(result, setup);
        }

        protected abstract void ValidateResponseDevices(ValidationResultCollection result, ExperimentalSetup setup);

        public abstract void CollectInstruments(Result result);

        protected abstract void InitializeResponseDevices(ExperimentalSetup setup);

        protected abstract void AddResponseDevices();

        protected abstract void DoStart();

        [XmlIgnore]
        public string TestID { get; set; }

        public void Initialize(string id, ExperimentalSetup setup)
        {
            if (setup == null)
                throw new ArgumentNullException("setup");


            // TestID must be set before the descriptors are built, because they include it.
            TestID = id;
            stimulator = setup.GetInstrument<IAnalogGenerator>(GetStimulatorDescriptor());
            // The sampler may be null; Start, Stop, InitializeSampleChannels and CollectResponse
            // all check for that before using it.
            sampler = setup.GetInstrument<ISweepSampler>(GetSamplerDescriptor());

            InitializeSampleChannels();
            InitializeResponseDevices(setup);
        }

        private void InitializeSampleChannels()
        {
            if (sampler != null && SamplingConfiguration != null)
            {
                foreach (var channel in sampler.Channels)
                {
                    // Appends the sampler's channel IDs in its own channel order; each call adds
                    // them again.
                    SamplingConfiguration.ChannelNames.Add(channel.ID);
                }
            }
        }

        [XmlIgnore]
        public ISweepSampler SweepSampler => sampler;

        [XmlIgnore]
        public IAnalogGenerator AnalogGenerator => stimulator;

        /// <summary>
        /// Add the stimulation device the devices library item fo the test
        /// </summary>
        public void AddDevices()
        {
            // Clearing first leaves only the stimulator and the response devices added by this
            // call.
            TestContext.Devices.Clear();
            TestContext.Devices.Add("Stimulator", StimulatorParameters.Create(stimulator));
            AddResponseDevices();
        }

        [XmlIgnore]
        protected ThresholdResult Result { get; private set; }

        [XmlIgnore]
        public ResponseState State { get; protected set; } = ResponseState.STOPPED;

        IAnalogGenerator stimulator;
        ISweepSampler sampler;
        List<StimulusChannel> channels;

        public void Start(ThresholdResult result, List<StimulusChannel> channels)
        {
            // State becomes RUNNING before sampling starts and before DoStart, so subclass code
            // sees a running algorithm.
            State = ResponseState.RUNNING;
            Result = result;
            this.channels = channels;

            if ( sampler !=null && SamplingConfiguration != null)
            {
                // Samples is derived from rate and duration; see SamplingConfiguration.
                sampler.SampleRate = SamplingConfiguration.SampleRate;
                sampler.Samples = SamplingConfiguration.Samples;
                sampler.StartSampling();
                Log.Debug("Sampling Started");
            }
            DoStart();
        }

        /// <summary>
        /// An estimate that has not failed becomes failed if any of its dependencies has failed.
        /// Propagation follows the order of Result.Estimates, so a failure passes along a chain
        /// listed in reverse order one link per call.
        /// </summary>
        protected void UpdateFailedStates()
        {
            foreach (var estimate in Result.Estimates)
            {
                var channel = channels.Lookup<StimulusChannel>(estimate.ID);

                if (channel.Dependencies != null)
                {
                    if (!estimate.Failed)
                    {
                        bool dependenciesFailed = false;
                        foreach (var dependency in channel.Dependencies)
                        {
                            ThresholdEstimate dependentEstimate = Result.Estimates.Lookup<ThresholdEstimate>(dependency.ID);
                            dependenciesFailed |= dependentEstimate.Failed;
                        }
                        estimate.Failed = dependenciesFailed;
                    }
                }
            }
        }

        public void Stop()
        {
            if ( sampler !=null && SamplingConfiguration !=null)
            {
                sampler.StopSampling();
            }
            DoStop();
            State = ResponseState.STOPPED;
        }

        protected virtual void DoStop() { }

        public abstract void Pause();

        public abstract void Restart();

        public ResponseState Run(StimulusChannel channel, double time, object currentResults)
        {
            if (!channel.IsInitialized )
            {
              
                // The estimate is fetched before channel.Initialize, and then gets the initial
                // function and the evaluated Imax.
                ThresholdEstimate estimate = Result.GetEstimate(channel.ID);
                channel.Initialize(currentResults);
                estimate.Function = channel.Algorithm.Estimate;
                estimate.Imax = channel.Imax;
            }

            return DoRun(channel, time, currentResults);
        }

        protected abstract ResponseState DoRun(StimulusChannel channel, double time, object currentResults);

        /// <summary>
        /// Always returns a DataSweep, empty when sampling is off or no sweep arrived, so callers
        /// need not check for null.
        /// </summary>
        protected DataSweep CollectResponse()
        {
            DataSweep sweep = new DataSweep();

            if (sampler != null && SamplingConfiguration != null)
            {
                if (sampler.Sweep != null)
                {
                    sweep = DataSweep.Create(sampler);
                    Log.Debug("Sweep collected");
                }
                else
                {
                    Log.Error("No sweep received for the stimulation");
                }
            }
            else
            {
                Log.Debug("No sampling configured");
            }
            return sweep;
        }

        protected void Stimulate(StimulusChannel channel, object currentResults)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            Log.Debug(string.Format("CHAN [ {0} ]Testing intensity: {1:0.000}", channel.ID, channel.Intensity));

            // The stimulus is evaluated at the scaled intensity (Imax times the algorithm's value)
            // before it is generated on the stimulator.
            channel.Stimulus.Evaluate(channel.Intensity);
            stimulator.Generate(StimulusUpdateRate, new IStimulus[] { channel.Stimulus });
        }

        protected ResponseAlgorithm() { }

        public enum ResponseState
        {
            STOPPED,
            RUNNING,
            FINISHED
        }
    }

}
