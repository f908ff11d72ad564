using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.TemporalSummation
{
    /// <summary>
    /// Gives NumberOfStimuli pressure stimuli on the primary cuff, or on both cuffs, each held for
    /// TimeOn and followed by TimeOff at zero pressure, while the VAS is recorded throughout.
    /// </summary>
    public class AlgometryTemporalSummationTest : AlgometryTest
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

        [XmlAttribute("t-on")]
        public string TimeOnScript { get => _timeOnScript.Script; set => _timeOnScript.Script = value; }
        private readonly CalculatedParameter<double> _timeOnScript = new CalculatedParameter<double>();

        /// <summary>
        /// Seconds each stimulus is on; the script runs on every read.
        /// </summary>
        [XmlIgnore]
        public double TimeOn { get => _timeOnScript.Execute("t-on"); }

        [XmlAttribute("t-off")]
        public string TimeOffScript { get => _timeOffScript.Script; set => _timeOffScript.Script = value; }
        private readonly CalculatedParameter<double> _timeOffScript = new CalculatedParameter<double>();

        [XmlIgnore]
        public double TimeOff { get => _timeOffScript.Execute("t-off"); }

        [XmlIgnore]
        public double Period => TimeOn + TimeOff;

        [XmlAttribute("number-of-stimuli")]
        public string NumberOfStimuliScript { get => _numberOfStimuliScript.Script; set => _numberOfStimuliScript.Script = value; }
        private readonly CalculatedParameter<int> _numberOfStimuliScript = new CalculatedParameter<int>();

        [XmlIgnore]
        public int NumberOfStimuli { get => _numberOfStimuliScript.Execute("number-of-stimuli"); }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }
        private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

        [XmlIgnore]
        public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

        public override double MaximalTime => NumberOfStimuli * Period;

        public override double MaximalPressure => 100.0;

        public override TestType TestType => TestType.ALGOMETRY_TEMPORAL_SUMMATION;

        public override Result CreateResult() => AlgometryTemporalSummationResult.Create(this);

        private AlgometryTemporalSummationResult result;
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
            double tOn = TimeOn;
            double tOff = TimeOff;
            var program = new List<Instruction>();
            for (int i = 0; i < NumberOfStimuli; i++)
            {
                program.Add(Instruction.Step(StimulationPressure, tOn));
                program.Add(Instruction.Step(0, tOff));
            }
            return program;
        }

        protected override bool DoStart()
        {
            // Evaluated once at start so that the program and the result use the same pressure.
            StimulationPressure = _stimulationPressureScript.Execute("StimulationPressure");
            result = Session.Initialize(this) as AlgometryTemporalSummationResult;
            bool flag = false;
            try
            {
                IPressureChannel pressureChannel1 = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
                IPressureChannel pressureChannel2 = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];
                pressureChannel1.SetStimulus(1, CreateProgram());
                pressureChannel2.SetStimulus(1, SecondCuff ? CreateProgram() : new List<Instruction>());

                Algometer.Ping = true;
                // The program runs to its end unless the subject presses the stop button.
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
                    // The program ran to its end, or the subject stopped it; a shortened recording
                    // gives fewer responses.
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
            log.AppendLine("  Responses: " + String.Join("; ", Array.ConvertAll(result.Responses, r => r.ToString("0.00"))));
            Log.Status(log.ToString());
        }
    }
}
