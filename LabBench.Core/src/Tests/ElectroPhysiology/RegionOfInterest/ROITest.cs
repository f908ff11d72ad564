/*
 * Runs an interactive region-of-interest electrophysiology test: an analog generator delivers a
 * stimulus at an adjustable intensity while a sweep sampler records the response. Each numeric
 * setting is held as a script string that is run again every time its property is read.
 * DoInitializationExperimentalSetup must run first to fetch both instruments. DoStart then
 * configures and starts the sampler and seeds the intensity and threshold ratio. After that,
 * Stimulate, the intensity and ratio adjusters and SetThreshold drive the session, and DoRun
 * stores each finished sweep in the shared ROIResult.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using LabBench.Interface;
using LabBench.Core.Data;
using LabBench.Core.Setup;
using LabBench.Core.Stimulation;
using LabBench.Core.Scripting;
using LabBench.Core.Tests;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest
{
    public class ROITest : Test
    {
        #region Private variables

        /// <summary>
        /// Fetched from the experimental setup in DoInitializationExperimentalSetup, so these stay
        /// null until that has run; CollectInstruments checks for that.
        /// </summary>
        private IAnalogGenerator stimulator;
        private ISweepSampler sampler;
        
        /// <summary>
        /// Current stimulus intensity: seeded from InitialIntensity in DoStart, clamped by the two
        /// step methods to the range 0 to MaximalIntensity, and applied by Stimulate.
        /// </summary>
        private double intensity;
        /// <summary>
        /// Result obtained from Session.Initialize in DoStart; the "as" cast leaves it null if the
        /// session returns another result type, which SetThreshold checks for.
        /// </summary>
        private ROIResult result;
        /// <summary>
        /// Percentage of the analysed response used as the threshold (SetThreshold divides it by
        /// 100); it is kept at or below 100 and never stepped down to 0 or below.
        /// </summary>
        private double thresholdRatio;

        /// <summary>
        /// Each CalculatedParameter pairs a serialized script string with an Execute call under the
        /// property's name, so the values below are not cached.
        /// </summary>
        private readonly CalculatedParameter<int> _sampleRate = new CalculatedParameter<int>();
        private readonly CalculatedParameter<double> _sampleDuration = new CalculatedParameter<double>();
        private readonly CalculatedParameter<int> _stimulusUpdateRate = new CalculatedParameter<int>();
        private readonly CalculatedParameter<double> _initialIntensity = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> _intensityStep = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> _maximalIntensity = new CalculatedParameter<double>();
        private readonly CalculatedParameter<bool> _relativeStep = new CalculatedParameter<bool>();
        private readonly CalculatedParameter<double> _thresholdPercentageFraction = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> _thresholdPercentageStep = new CalculatedParameter<double>();
        #endregion
        #region Public Properties

        public double Intensity { get { return intensity; } }

        public double CurrentThresholdRatio { get { return thresholdRatio; } }
        #endregion

        #region Test overrides

        public override TestType TestType => TestType.ELECTROPHYSIOLOGY_REGION_OF_INTEREST;

        [XmlIgnore]
        public int Samples
        {
            get
            {
                // SampleDuration is divided by 1000, so it is taken in milliseconds; for example
                // 20000 Hz for 250 ms gives 5000 samples, and the int cast drops any fraction.
                return (int)(SampleRate * SampleDuration / 1000d);
            }
        }
        /// <summary>
        /// Fixed update rate whose parameter is 50.
        /// </summary>
        public override RateParameter UpdateRate => new DeterministicRateParameter { Parameter = 50 };

        public ISweepSampler Sampler { get { return sampler; } }

        [XmlAttribute("channel")]
        public string Channel { get; set; }

        [XmlAttribute("sample-rate")]
        public string SampleRateScript
        {
            get { return _sampleRate.Script; }
            set { _sampleRate.Script = value; }
        }
        
        //Sweep sampling rate in Hz
        [XmlIgnore]
        public int SampleRate => _sampleRate.Execute("SampleRate");

        [XmlAttribute("sample-duration")]
        public string SampleDurationScript
        {
            get { return _sampleDuration.Script; }
            set { _sampleDuration.Script = value; }
        }
        
        [XmlIgnore]
        public double SampleDuration => _sampleDuration.Execute("SampleDuration");

        [XmlAttribute("stimulus-update-rate")]
        public string StimulusUpdateRateScript
        {
            get { return _stimulusUpdateRate.Script; }
            set { _stimulusUpdateRate.Script = value; }
        }
        
        [XmlIgnore]//Hz
        public int StimulusUpdateRate => _stimulusUpdateRate.Execute("StimulusUpdateRate");

        [XmlAttribute("initial-intensity")]
        public string InitialIntensityScript
        {
            get { return _initialIntensity.Script; }
            set { _initialIntensity.Script = value; }
        }
        
        [XmlIgnore]
        public double InitialIntensity => _initialIntensity.Execute("InitialIntensity");

        [XmlAttribute("intensity-step")]
        public string IntensityStepScript
        {
            get { return _intensityStep.Script; }
            set { _intensityStep.Script = value; }
        }
        
        [XmlIgnore]
        public double IntensityStep => _intensityStep.Execute("IntensityStep");

        [XmlAttribute("maximal-intensity")]
        public string MaximalIntensityScript
        {
            get { return _maximalIntensity.Script; }
            set { _maximalIntensity.Script = value; }
        }
        
        [XmlIgnore]
        public double MaximalIntensity => _maximalIntensity.Execute("MaximalIntensity");

        [XmlAttribute("step-is-relative")]
        public string RelativeStepScript
        {
            get { return _relativeStep.Script; }
            set { _relativeStep.Script = value; }
        }
        
        [XmlIgnore]
        public bool RelativeStep => _relativeStep.Execute("RelativeStep");

        [XmlElement("roi")]
        public ROI Region { get; set; }

        [XmlElement("pulse", typeof(Pulse))]
        [XmlElement("ramp", typeof(Ramp))]
        [XmlElement("sine", typeof(Sine))]
        [XmlElement("arbitrary", typeof(Arbitrary))]
        [XmlElement("combined", typeof(CombinedStimulus))]
        [XmlElement("repeated", typeof(RepeatedStimulus))]
        public Stimulus Stimulus { get; set; }

        /// <summary>
        /// Carries no XmlAttribute, so XmlSerializer writes it as a child element named after the
        /// property rather than as an attribute.
        /// </summary>
        public string ThresholdPercentageFractionScript
        {
            get { return _thresholdPercentageFraction.Script; }
            set { _thresholdPercentageFraction.Script = value; }
        }
        
        public double ThresholdPercentageFraction => _thresholdPercentageFraction.Execute("ThresholdPercentageFraction");

        public string ThresholdPercentageStepScript
        {
            get { return _thresholdPercentageStep.Script; }
            set { _thresholdPercentageStep.Script = value; }
        }
        
        public double ThresholdPercentageStep => _thresholdPercentageStep.Execute("ThresholdPercentageStep");

        /// <summary>
        /// Both descriptors combine the test type, this test's ID and a role name, and
        /// GetRequiredDevices, validation and instrument lookup all use them.
        /// </summary>
        public InstrumentDescriptor StimulatorDescriptor => new InstrumentDescriptor(TestType, ID, "Stimulator");

        public InstrumentDescriptor SamplerDescriptor => new InstrumentDescriptor(TestType, ID, "SweepSampler");

        public override List<InstrumentDescriptor> GetRequiredDevices() =>
            new List<InstrumentDescriptor>() { StimulatorDescriptor, SamplerDescriptor };

        public override bool PausePossible => false;

        protected override void DoInitializationExperimentalSetup(ExperimentalSetup setup, Session session)
        {
            stimulator = setup.GetInstrument<IAnalogGenerator>(StimulatorDescriptor);
            sampler = setup.GetInstrument<ISweepSampler>(SamplerDescriptor);
            // Hands the current Session to every dependency once the instruments are in place.
            InitializeDependencies();
        }

        public override void CollectInstruments(Result result)
        {
            if (stimulator != null)
                result.AddInstrument("Stimulator", stimulator.Identity);
            if (sampler != null)
                result.AddInstrument("Sampler", sampler.Identity);
        }

        private void InitializeDependencies() => Dependencies.ForEach(d => d.Session = Session);

        public override void ValidateExperimentalSetup(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null) throw new ArgumentNullException("result");
            if (setup == null) throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IAnalogGenerator>(StimulatorDescriptor, result);
            setup.ValidateInstrument<ISweepSampler>(SamplerDescriptor, result);
        }
        
        /// <summary>
        /// Only checks that the arguments are not null; no protocol rules are applied here.
        /// </summary>
        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if (result == null) throw new ArgumentNullException("result");
            if (protocol == null) throw new ArgumentNullException("protocol");
        }

        public override Result CreateResult() => ROIResult.Create(this);

        /// <summary>
        /// Clears the device table before adding the stimulator's parameters, so only the
        /// stimulator is exposed; the sampler is never added.
        /// </summary>
        public void AddDevices()
        {
            TestContext.Devices.Clear();
            TestContext.Devices.Add("Stimulator", StimulatorParameters.Create(stimulator));
        }
        #region Test life-time methods

        protected override bool DoStart()
        {
            AddDevices();

            //Call to initialize signals
            Stimulus.Evaluate(0);

            // Session.Initialize is called after the stimulus has been evaluated at 0 and before
            // the sampler is configured.
            result = Session.Initialize(this) as ROIResult;
            
            // Rate and length must be set before StartSampling; Samples is derived from SampleRate
            // and SampleDuration at this moment.
            sampler.SampleRate = SampleRate;
            sampler.Samples = Samples;

            sampler.StartSampling();
            sampler.ResetSampling();

            thresholdRatio = ThresholdPercentageFraction;
            // A script result of zero or below falls back to a ratio of 50 percent.
            if (thresholdRatio <= 0)
            {
                thresholdRatio = 50;
            }

            intensity = InitialIntensity;

            Log.Debug("Sampling Started");
            return true;
        }
        #endregion

        #endregion
        #region interactive actions 

        public void Stimulate()
        {
            // Resets the sampler, evaluates the stimulus at the current intensity and then hands
            // it to the stimulator at StimulusUpdateRate.
            sampler.ResetSampling();
            Stimulus.Evaluate(intensity);
            stimulator.Generate(StimulusUpdateRate, Stimulus);
        }

        public void CompleteTest()
        {
            // Moves the test to Pending and then Accept, in that order.
            Pending(); 
            Accept(); 
        }

        public void IncreaseIntensity()
        {
            // A relative step scales with the current intensity: 2.0 with a step of 0.1 becomes
            // 2.2. From 0 a relative step stays at 0.
            if (RelativeStep)
            {
                intensity += IntensityStep * intensity;
            }
            else
            {
                intensity += IntensityStep;
            }
            // Any step that would pass MaximalIntensity is cut back to it.
            intensity = intensity > MaximalIntensity ? MaximalIntensity : intensity;
        }

        public void DecreaseIntensity()
        {
            // Mirrors IncreaseIntensity: 2.0 with a relative step of 0.1 becomes 1.8, and the
            // result is floored at 0 rather than MaximalIntensity.
            if (RelativeStep)
            {
                intensity -= IntensityStep * intensity;
            }
            else
            {
                intensity -= IntensityStep;
            }
            intensity = intensity < 0 ? 0 : intensity;
        }

        public bool SetThreshold(double[] signal, out double threshold)
        {
            if (signal == null)
                throw new ArgumentNullException("signal");
            threshold = 0;
            // Without an ROIResult the threshold is left at 0 and false is returned.
            if (result != null)
            {
                // Analyzes the signal over the result's region using the sample rate and the
                // result's Toffset, then stores ratio percent of the response value: a response of
                // 8 at a ratio of 50 gives a threshold of 4.
                var response = result.Region.Analyze(signal, SampleRate, result.Toffset);
                result.Region.Threshold = response.Value * thresholdRatio / 100.0;
                threshold = result.Region.Threshold;
                return true;
            }
            return false;
        }


        public void IncreaseThresholdRatio()
        {
            // A step script of zero or below falls back to 10; a step that would pass 100 sets the
            // ratio to exactly 100 (95 plus 10 gives 100).
            var step = ThresholdPercentageStep <= 0 ? 10 : ThresholdPercentageStep;
            if (thresholdRatio + step <= 100)
            {
                thresholdRatio += step;
            }
            else
            {
                thresholdRatio = 100;
            }
        }

        public void DecreaseThresholdRatio()
        {
            var step = ThresholdPercentageStep <= 0 ? 10 : ThresholdPercentageStep;
            // A step that would reach 0 or go below is ignored rather than clamped: at a ratio of
            // 5 with a step of 10 the ratio stays 5.
            if (thresholdRatio - step > 0)
            {
                thresholdRatio -= step;
            }
        }

        protected override void DoRun()
        {
            // Only records when the sampler has a sweep ready; reset afterwards so the same sweep
            // is not added twice.
            if (sampler.Sweep != null)
            {
                result.Sweeps.Add(DataSweep.Create(sampler));

                sampler.ResetSampling();
                Log.Debug(string.Format("ROI Test: Sweep Recorded [ Count: {0} ]", result.Sweeps.Count));
            }
        }

        /// <summary>
        /// Aborting and accepting both just stop sampling and report success.
        /// </summary>
        protected override bool DoAbort()
        {
            sampler.StopSampling();
            return true;
        }

        protected override bool DoAccept()
        {
            sampler.StopSampling();
            return true;
        }

        protected override bool DoPause() => true;

        protected override bool DoActivate() => true;

        /// <summary>
        /// Writes the T1, T2 and Threshold of the Region property with two decimals.
        /// </summary>
        protected override void LogResults()
        {
            var status = new StringBuilder();
            status.AppendLine("REGION OF INTERREST");
            status.AppendLine(string.Format("   T1        : {0:0.00}", Region.T1));
            status.AppendLine(string.Format("   T2        : {0:0.00}", Region.T2));
            status.AppendLine(string.Format("   Threshold : {0:0.00}", Region.Threshold));
            Log.Status(status.ToString());
        }
        #endregion
    }
}
