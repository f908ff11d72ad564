/*
 * Runs a stimulus-response experiment: an analog generator delivers a stimulus at a rising
 * intensity, a sweep sampler records one sweep per stimulus, and each sweep is scored over a
 * region of interest taken from another test's stored result. DoInitializationExperimentalSetup
 * binds the instruments. DoStart loads the region, configures the sampler and fires the first
 * stimulus. DoRun, called repeatedly, waits for a sweep, stores it with its response, and either
 * stops or raises the intensity and stimulates again. Most numeric settings are scripts held in
 * CalculatedParameter fields and are evaluated through named Execute calls when read.
 */
using System;
using System.Collections.Generic;
using LabBench.Core.Data;
using LabBench.Core.Scripting;
using LabBench.Core.Setup;
using LabBench.Core.Stimulation;
using LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using LabBench.Storage;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.ElectroPhysiology.StimulusResponse
{
    public  class SRTest: Test
    {
        // execution scripting fields
        // all cached values represent result in a specific stage in execution.
        // all script parameters are calculated and accessed before any other value via executed script
        // to enable reusing of parameters though dependencies
        private readonly CalculatedParameter<int> _sampleRate = new CalculatedParameter<int>();
        private readonly CalculatedParameter<double> _sampleDuration = new CalculatedParameter<double>();
        private readonly CalculatedParameter<int> _stimulusUpdateRate = new CalculatedParameter<int>();
        private readonly CalculatedParameter<double> _initialIntensity = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> _intensityIncrease = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> _maximalIntensity = new CalculatedParameter<double>();



        // configurable parameters
        [XmlAttribute("channel")]
        public string Channel { get; set; }


        /// <summary>
        /// The script text is what XML carries; the value is only obtained through SampleRate,
        /// which calls Execute with the name SampleRate.
        /// </summary>
        [XmlAttribute("sample-rate")]
        public string SampleRateScript
        {
            get { return _sampleRate.Script; }
            set { _sampleRate.Script = value; }
        }

        [XmlIgnore]
        public int SampleRate { get { return _sampleRate.Execute("SampleRate"); } }


        [XmlAttribute("sample-duration")]
        public string SampleDurationScript
        {
            get { return _sampleDuration.Script; }
            set { _sampleDuration.Script = value; }
        }

        [XmlIgnore]
        public double SampleDuration { get { return _sampleDuration.Execute("SampleDuration"); } }

        [XmlAttribute("stimulus-update-rate")]
        public string StimulusUpdateRateScript
        {
            get { return _stimulusUpdateRate.Script; }
            set { _stimulusUpdateRate.Script = value; }
        }

        [XmlIgnore]
        public int StimulusUpdateRate { get { return _stimulusUpdateRate.Execute("StimulusUpdateRate"); } }


        /// <summary>
        /// The test identifier for the ROI.
        /// Must be set for executing the test.
        /// </summary>
        [XmlAttribute("roi-test-identifier")]
        public string ROI { get; set; }


        [XmlAttribute("initial-intensity")]
        public string InitialIntensityScript
        {
            get { return _initialIntensity.Script; }
            set { _initialIntensity.Script = value; }
        }

        [XmlIgnore]
        public double InitialIntensity { get { return _initialIntensity.Execute("InitialIntensity"); } }


        [XmlAttribute("intensity-increase")]
        public string IntensityIncreaseScript
        {
            get { return _intensityIncrease.Script; }
            set { _intensityIncrease.Script = value; }
        }

        [XmlIgnore]
        public double IntensityIncrease { get { return _intensityIncrease.Execute("IntensityIncrease"); } }



        [XmlAttribute("maximal-intensity")]
        public string MaximalIntensityScript
        {
            get { return _maximalIntensity.Script; }
            set { _maximalIntensity.Script = value; }
        }

        [XmlIgnore]
        public double MaximalIntensity { get { return _maximalIntensity.Execute("MaximalIntensity"); } }


        /// <summary>
        /// The element name picks the rate type: update-rate-deterministic or update-rate-random.
        /// </summary>
        [XmlElement("update-rate-deterministic", typeof(DeterministicRateParameter))]
        [XmlElement("update-rate-random", typeof(UniformlyDistributedRateParameter))]
        public RateParameter UpdateRateValue { get; set; }

        [XmlIgnore]
        public override RateParameter UpdateRate { get { return UpdateRateValue; } }


        /// <summary>
        /// Only manual-stop-criterion maps to a type when reading XML. StopCriterion is used
        /// without null checks in device listing, setup, validation and DoRun, so it must be set.
        /// </summary>
        [XmlElement("manual-stop-criterion", typeof(ManualStopCriterion))]
        
        public StopCriterion StopCriterion {get;set;}


        /// <summary>
        /// The element name selects the Stimulus subtype; the same object is re-evaluated at each
        /// new intensity in Stimulate.
        /// </summary>
        [XmlElement("pulse", typeof(Pulse))]
        [XmlElement("ramp", typeof(Ramp))]
        [XmlElement("sine", typeof(Sine))]
        [XmlElement("arbitrary", typeof(Arbitrary))]
        [XmlElement("combined", typeof(CombinedStimulus))]
        [XmlElement("repeated", typeof(RepeatedStimulus))]
        public Stimulus Stimulus { get; set; }



        [XmlIgnore]
        public override TestType TestType
        {
            get { return TestType.ELECTROPHYSIOLOGY_STIMULUS_RESPONSE; }
        }




        [XmlIgnore]
        public double Intensity
        {
            get { return intensity; }
        }

        [XmlIgnore]
        public ISweepSampler Sampler { get { return sampler; } }

        [XmlIgnore]
        public int Samples
        {
            // Divides rate times duration by 1000 and truncates: a rate of 10000 with a duration
            // of 50 gives 500 samples.
            get { return (int)(SampleRate * SampleDuration / 1000.0); }
        }

        /// <summary>
        /// Builds a new descriptor on each read, keyed by test type, ID and role; the same keys
        /// serve GetRequiredDevices, ValidateExperimentalSetup and the instrument lookup.
        /// </summary>
        public InstrumentDescriptor StimulatorDescriptor
        {
            get { return new InstrumentDescriptor(this.TestType, ID, "Stimulator"); }
        }

        public InstrumentDescriptor SamplerDescriptor
        {
            get { return new InstrumentDescriptor(this.TestType, ID, "SweepSampler"); }
        }


        /// <summary>
        /// Set by DoInitializationExperimentalSetup (stimulator, sampler) and by DoStart
        /// (intensity, result, region); the run methods assume both have happened.
        /// </summary>
        private IAnalogGenerator stimulator;
        private ISweepSampler sampler;
        private double intensity;
        private SRResult result;
        private ROI region;

        [XmlIgnore]
        public ROI Region { get { return region; } }

        public override List<InstrumentDescriptor> GetRequiredDevices()
        {
            var res = new List<InstrumentDescriptor>() { StimulatorDescriptor, SamplerDescriptor };
            // The stop criterion may need its own response devices, which are appended after the
            // stimulator and sampler.
            res.AddRange(StopCriterion.GetResponseDevices(ID));
            return res;
        }
        




        public override bool PausePossible
        {
            get { return false; }
        }

        protected override void DoInitializationExperimentalSetup(ExperimentalSetup setup, Session session)
        {
            stimulator = setup.GetInstrument<IAnalogGenerator>(StimulatorDescriptor);
            sampler = setup.GetInstrument<ISweepSampler>(SamplerDescriptor);
            // Dependencies receive this test's Session before the stop criterion binds its
            // response devices.
            InitializeDependencies();
            StopCriterion.InitializeResponseDevices(ID, setup);
        }

        public override void CollectInstruments(Result result)
        {
            if (stimulator != null)
                result.AddInstrument("Stimulator", stimulator.Identity);
            if (sampler != null)
                result.AddInstrument("Sampler", sampler.Identity);
            StopCriterion.CollectInstruments(result);
        }

        private void InitializeDependencies()
        {
            Dependencies.ForEach(delegate (TestDependency d)
           {
               d.Session = this.Session;
           });
        }





        public override void ValidateExperimentalSetup(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (setup == null)
                throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IAnalogGenerator>(StimulatorDescriptor, result);
            setup.ValidateInstrument<ISweepSampler>(SamplerDescriptor, result);
            StopCriterion.ValidateResponseDevices(ID, result, setup);
        }


        /// <summary>
        /// Only the stop criterion is checked here; the protocol is only tested for null.
        /// </summary>
        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (protocol == null)
                throw new ArgumentNullException("protocol");
            StopCriterion.Validate(result);            

        }



        public override Result CreateResult()
        {
            return SRResult.Create(this);
        }



        /// <summary>
        /// Clears TestContext.Devices first, so only the stimulator and the stop criterion's
        /// response devices remain registered for this run.
        /// </summary>
        public  void AddDevices()
        {
            TestContext.Devices.Clear();
            TestContext.Devices.Add("Stimulator", StimulatorParameters.Create(stimulator));
            StopCriterion.AddResponseDevices();
        }

        protected override bool DoStart()
        {
            // The ROI setting names the test whose result holds the region; if that result is
            // missing or is not an ROIResult, nothing starts and false is returned.
            if (TestContext.Results.ContainsKey(ROI))
            {
                ROIResult roi = TestContext.Results[ROI] as ROIResult;


                if (roi != null)
                {
                    region = roi.Region;
                    AddDevices();

                    intensity = InitialIntensity;
                    Stimulus.Evaluate(intensity);

                    result = this.Session.Initialize(this) as SRResult;


                    // The sampler's rate and sweep length are configured before StartSampling, and
                    // ResetSampling follows, as it does after each consumed sweep in DoRun.
                    sampler.SampleRate = SampleRate;
                    sampler.Samples = Samples;

                    sampler.StartSampling();
                    sampler.ResetSampling();
                    Log.Debug("Sampling Started");
                    StopCriterion.Initialize();
                    // Initial stimulation
                    Stimulate();
                    return true;
                }
            }
            return false;
        }

        protected override void DoRun()
        {
            // Each call does nothing until the sampler has a sweep, so the loop advances one
            // stimulus per recorded sweep.
            if (sampler.Sweep != null)
            {
                // Collect the sweep and analyze this
                DataSweep sweep = DataSweep.Create(sampler);


                // The region analyzes only the channel named by the result, using SampleRate and
                // the result's Toffset, and yields one response value, stored with the intensity
                // that produced the sweep.
                double[] values = sweep.Channels[result.Channel].Values;
                StimulationResponse response = region.Analyze(values, SampleRate, result.Toffset);
                result.Add(sweep, intensity, response.Value);
                // The sampler is reset after the sweep is copied and before the next stimulus is
                // sent.
                sampler.ResetSampling();


                // The criterion sees every intensity and response so far; when it is met, or the
                // maximal intensity was already used, Pending is called and no further stimulus is
                // sent.
                if (StopCriterion.Evaluate(result.Intensities, result.Responses))
                {
                    Pending();

                }
                else if (intensity>= MaximalIntensity)
                {
                    Pending();
                    Log.Debug("Reached maximal intensity without the stop criterion being fullfilled");
                }
                else
                {
                    // Intensity grows by a fraction of itself and is capped: 10 with
                    // IntensityIncrease 0.2 and a maximum of 13 gives 12, then 13, and the sweep
                    // at 13 ends the run through the maximal-intensity branch. An initial
                    // intensity of 0 stays 0.
                    intensity += intensity*IntensityIncrease;
                    intensity = intensity > MaximalIntensity ? MaximalIntensity : intensity;
                    Stimulate();

                }

                
            }
        }



        /// <summary>
        /// Re-evaluates the shared Stimulus at the current intensity and sends it to the stimulator
        /// at StimulusUpdateRate.
        /// </summary>
        public void Stimulate()
        {
            Stimulus.Evaluate(intensity);
            stimulator.Generate(StimulusUpdateRate, new IStimulus[] { Stimulus });
        }


        /// <summary>
        /// Stores the sweep without analysis or intensity, unlike DoRun, and resets the sampler.
        /// </summary>
        protected void CollectSweep()
        {
            if (sampler.Sweep != null)
            {


                DataSweep sweep = DataSweep.Create(sampler);
                result.Sweeps.Add(sweep);
                sampler.ResetSampling();
                Log.Debug(string.Format("ROI Test: Sweep Recorded [ Count: {0} ]", result.Sweeps.Count));
            }
        }



        /// <summary>
        /// Marks the result completed and not failed; DoAbort only stops sampling and leaves both
        /// flags unchanged.
        /// </summary>
        protected override bool DoAccept()
        {
            result.CompletedValue = true;
            result.FailedValue = false;
            sampler.StopSampling();
            return true;
        }

        protected override bool DoAbort()
        {
            sampler.StopSampling();
            return true;
        }


        protected override void LogResults()
        {
        }

        protected override bool DoPause()
        {
            return true;
        }

        protected override bool DoActivate()
        {
            return true;
        }
    }
}
