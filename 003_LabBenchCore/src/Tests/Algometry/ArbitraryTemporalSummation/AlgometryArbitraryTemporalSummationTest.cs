using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation
{
    /// <summary>
    /// Temporal summation where stimulus i has its own pressure, TimeOn and TimeOff: each is held
    /// at its pressure for its TimeOn, then at zero for its TimeOff, while the VAS is recorded
    /// throughout. The lists are written as the result writes them.
    /// </summary>
    public class AlgometryArbitraryTemporalSummationTest : AlgometryTest
    {
        public override RateParameter UpdateRate
        {
            get => new DeterministicRateParameter()
            {
                Parameter = 50
            };
        }

        [XmlArray("pressure-stimulate")]
        [XmlArrayItem("p")]
        public List<NumberValue> StimulationPressureValues { get; set; } = new List<NumberValue>();

        [XmlArray("t-on")]
        [XmlArrayItem("t")]
        public List<NumberValue> TimeOnValues { get; set; } = new List<NumberValue>();

        [XmlArray("t-off")]
        [XmlArrayItem("t")]
        public List<NumberValue> TimeOffValues { get; set; } = new List<NumberValue>();

        /// <summary>
        /// One pressure per stimulus, in kPa.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<double> StimulationPressure => StimulationPressureValues.Select(v => v.Value);

        /// <summary>
        /// Seconds each stimulus is on.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<double> TimeOn => TimeOnValues.Select(v => v.Value);

        [XmlIgnore]
        public IEnumerable<double> TimeOff => TimeOffValues.Select(v => v.Value);

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }
        private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

        [XmlIgnore]
        public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

        public override double MaximalTime => TimeOn.Sum() + TimeOff.Sum();

        public override double MaximalPressure => 100.0;

        public override TestType TestType => TestType.ALGOMETRY_ARBITRARY_TEMPORAL_SUMMATION;

        public override Result CreateResult() => AlgometryArbitraryTemporalSummationResult.Create(this);

        private AlgometryArbitraryTemporalSummationResult result;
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
            var program = new List<Instruction>();
            for (int i = 0; i < StimulationPressureValues.Count; i++)
            {
                program.Add(Instruction.Step(StimulationPressureValues[i].Value, TimeOnValues[i].Value));
                program.Add(Instruction.Step(0, TimeOffValues[i].Value));
            }
            return program;
        }

        protected override bool DoStart()
        {
            result = Session.Initialize(this) as AlgometryArbitraryTemporalSummationResult;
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
                    // The program ran to its end, or the subject stopped it; responses beyond the
                    // recording come out as NaN.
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
            log.AppendLine("  Responses: " + String.Join("; ", result.Responses.Select(r => r.ToString("0.00"))));
            Log.Status(log.ToString());
        }
    }
}
