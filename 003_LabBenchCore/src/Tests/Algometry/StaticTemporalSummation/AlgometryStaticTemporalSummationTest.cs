using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StaticTemporalSummation
{
    /// <summary>
    /// Constant-pressure test: one step at the scripted pressure for the scripted duration on the
    /// primary cuff, optionally mirrored on the second cuff, while the VAS is recorded throughout.
    /// </summary>
    public class AlgometryStaticTemporalSummationTest : AlgometryTest
    {
        public override RateParameter UpdateRate
        {
            get => new DeterministicRateParameter()
            {
                Parameter = 50
            };
        }

        [XmlIgnore]
        public double StimulationPressure { get; private set; }

        [XmlAttribute("pressure-stimulate")]
        public string StimulationPressureValue { get => _stimulationPressureScript.Script; set => _stimulationPressureScript.Script = value; }
        private readonly CalculatedParameter<double> _stimulationPressureScript = new CalculatedParameter<double>();

        [XmlAttribute("stimulus-duration")]
        public string StimulusDurationScript { get => _stimulusDurationScript.Script; set => _stimulusDurationScript.Script = value; }
        private readonly CalculatedParameter<double> _stimulusDurationScript = new CalculatedParameter<double>();

        /// <summary>
        /// Seconds; the script runs on every read.
        /// </summary>
        [XmlIgnore]
        public double StimulusDuration { get => _stimulusDurationScript.Execute("stimulus-duration"); }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }
        private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

        [XmlIgnore]
        public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

        /// <summary>
        /// The test lasts no longer than the single step.
        /// </summary>
        public override double MaximalTime => StimulusDuration;

        public override double MaximalPressure => 100.0;

        public override TestType TestType => TestType.ALGOMETRY_STATIC_TEMPORAL_SUMMATION;

        public override Result CreateResult() => AlgometryStaticTemporalSummationResult.Create(this);

        private AlgometryStaticTemporalSummationResult result;
        private bool initializing;

        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));
            if (protocol == null)
                throw new ArgumentNullException(nameof(protocol));
            if (protocol.Tests == null)
                throw new ArgumentNullException("Tests in protocol is null");
        }

        public List<Instruction> CreateProgram()
        {
            return new List<Instruction>()
            {
                Instruction.Step(StimulationPressure, StimulusDuration)
            };
        }

        protected override bool DoStart()
        {
            // Evaluated once at start so that the program sent to both cuffs uses the same pressure.
            StimulationPressure = _stimulationPressureScript.Execute("StimulationPressure");
            result = Session.Initialize(this) as AlgometryStaticTemporalSummationResult;
            bool flag = false;
            try
            {
                IPressureChannel pressureChannel1 = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
                IPressureChannel pressureChannel2 = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];
                pressureChannel1.SetStimulus(1, CreateProgram());
                pressureChannel2.SetStimulus(1, SecondCuff ? CreateProgram() : new List<Instruction>());

                Algometer.Ping = true;
                // The step runs to its end unless the subject presses the stop button.
                Algometer.StartStimulation(AlgometerStopCriterion.PAIN_DETECTION_THRESHOLD, false);
                // Updates are ignored until a NONE update arrives, so a stop condition left over
                // from a previous run does not end this one.
                initializing = true;
                flag = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return flag;
        }

        protected void OnStatusUpdated(IAlgometerStatus status)
        {
            if (State == TestState.RUNNING)
            {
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
                else if ((status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE ||
                          status.StopCondition == AlgometerStopCondition.PAIN_DETECTION_THRESHOLD) && !initializing)
                {
                    // The step ran to its end, or the subject stopped it.
                    double P1 = PrimaryChannel == 1 ? status.FinalPressure[0] : status.FinalPressure[1];
                    double P2 = PrimaryChannel == 1 ? status.FinalPressure[1] : status.FinalPressure[0];
                    result.Add(P1, P2, status.FinalVasScore);
                    Pending();
                }
                else
                {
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

        protected override void LogResults()
        {
            var log = new System.Text.StringBuilder();
            log.AppendLine("RESULTS OF TEST [ " + Name + " ]");
            log.AppendLine(String.Format("  Pressure: {0:0.00}kPa for {1:0.00}s", StimulationPressure, result.StimulusDuration));
            Log.Status(log.ToString());
        }
    }
}
