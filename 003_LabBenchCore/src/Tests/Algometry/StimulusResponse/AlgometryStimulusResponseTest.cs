using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StimulusResponse
{
    /// <summary>
    /// Ramps the pressure on the primary cuff, or on both cuffs, while the VAS is recorded
    /// throughout; the stop mode decides what ends the ramp.
    /// </summary>
    public class AlgometryStimulusResponseTest : AlgometryTest
    {
        public override RateParameter UpdateRate
        {
            get => new DeterministicRateParameter()
            {
                Parameter = 50
            };
        }

        private double maximalTime = 60;

        [XmlAttribute("pressure-limit")]
        public string PressureLimitString { get => _pressureLimitScript.Script; set => _pressureLimitScript.Script = value; }
        private readonly CalculatedParameter<double> _pressureLimitScript = new CalculatedParameter<double>();

        /// <summary>
        /// The script runs on every read; the value is the top of the ramp.
        /// </summary>
        public override double MaximalPressure { get => _pressureLimitScript.Execute("pressure-limit"); }

        [XmlAttribute("delta-pressure")]
        public string DeltaPressureString { get => _deltaPressureScript.Script; set => _deltaPressureScript.Script = value; }
        private readonly CalculatedParameter<double> _deltaPressureScript = new CalculatedParameter<double>();

        public double DeltaPressure { get => _deltaPressureScript.Execute("delta-pressure"); }

        [XmlAttribute("vas-pdt")]
        public string VasPDTString { get => _vasPDTScript.Script; set => _vasPDTScript.Script = value; }
        private readonly CalculatedParameter<double> _vasPDTScript = new CalculatedParameter<double>();

        [XmlIgnore]
        public double VasPDT { get => _vasPDTScript.Execute("vas-pdt"); }

        [XmlAttribute("stop-mode")]
        public AlgometerStopCriterion StopMode { get; set; }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }
        private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

        [XmlIgnore]
        public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

        public override double MaximalTime => maximalTime;

        public override TestType TestType => TestType.ALGOMETRY_STIMULUS_RESPONSE;

        public override Result CreateResult() => AlgometryStimulusResponseResult.Create(this);

        private AlgometryStimulusResponseResult result;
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

        private List<Instruction> CreateRamp()
        {
            return new List<Instruction>()
            {
                Instruction.Increment(DeltaPressure, MaximalPressure / DeltaPressure)
            };
        }

        protected override bool DoStart()
        {
            // Set before Session.Initialize so that the result records the time of the ramp.
            maximalTime = MaximalPressure / DeltaPressure;
            result = Session.Initialize(this) as AlgometryStimulusResponseResult;
            bool flag = false;
            try
            {
                IPressureChannel pressureChannel1 = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
                IPressureChannel pressureChannel2 = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];
                pressureChannel1.SetStimulus(1, CreateRamp());
                pressureChannel2.SetStimulus(1, SecondCuff ? CreateRamp() : new List<Instruction>());

                Algometer.Ping = true;
                Algometer.StartStimulation(StopMode, false);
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
                    // P1 is the primary cuff and P2 the other one, whichever hardware channel is
                    // primary.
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
                    // The final sample is appended so that PTT and PTL read the stop point.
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

        /// <summary>
        /// Identical pressure counts as a normal end in either stop mode; any other criterion, or
        /// any other stop condition, leads to an abort.
        /// </summary>
        private bool IsValidStopCondition(IAlgometerStatus status)
        {
            switch (StopMode)
            {
                case AlgometerStopCriterion.PAIN_DETECTION_THRESHOLD:
                    return status.StopCondition == AlgometerStopCondition.PAIN_DETECTION_THRESHOLD || status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE;
                case AlgometerStopCriterion.MECHANICAL_PAIN_THRESHOLD:
                    return status.StopCondition == AlgometerStopCondition.MECHANICAL_PAIN_THRESHOLD || status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE;
                default:
                    return false;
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
            log.AppendLine(String.Format("  PDT: {0:0.00}kPa", result.PDT));
            log.AppendLine(String.Format("  PTT: {0:0.00}kPa", result.PTT));
            log.AppendLine(String.Format("  PTL: {0:0.00}cm", result.PTL));
            Log.Status(log.ToString());
        }
    }
}
