/*
 * Builds a single ramp program whose rate and limit come from scripts, and uses the stop mode to
 * decide which algometer stop conditions end the test normally. DoStart fixes the maximal time
 * from the limit and the rate before the base class starts the algometer. The base class consults
 * IsValidStopCondition for updates that report a stop once initialization is over.
 */
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StimulusResponse
{
    /// <summary>
    /// Ramps the pressure on the primary cuff, or on both cuffs, while the VAS is recorded
    /// throughout; the stop mode decides what ends the ramp.
    /// </summary>
    public class AlgometryStimulusResponseTest : AlgometryProgramTest<AlgometryStimulusResponseResult>
    {
        /// <summary>
        /// Reported as MaximalTime until DoStart replaces it with the length of the ramp.
        /// </summary>
        private double maximalTime = 60;

        [XmlAttribute("pressure-limit")]
        public string PressureLimitString { get => _pressureLimitScript.Script; set => _pressureLimitScript.Script = value; }
        private readonly CalculatedParameter<double> _pressureLimitScript = new CalculatedParameter<double>();

        /// <summary>
        /// Every read runs the pressure-limit script, so the limit, the ramp length and the program
        /// each evaluate it separately.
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

        public override double MaximalTime => maximalTime;

        public override TestType TestType => TestType.ALGOMETRY_STIMULUS_RESPONSE;

        public override Result CreateResult() => AlgometryStimulusResponseResult.Create(this);

        /// <summary>
        /// Example: a limit of 100 and a delta of 2 give one increment of 2 with a second argument
        /// of 50, the same quotient that DoStart stores as the maximal time. With a delta of 0,
        /// double division yields infinity or NaN.
        /// </summary>
        public override List<Instruction> CreateProgram()
        {
            return new List<Instruction>()
            {
                Instruction.Increment(DeltaPressure, MaximalPressure / DeltaPressure)
            };
        }

        protected override AlgometerStopCriterion StopCriterion => StopMode;

        protected override bool DoStart()
        {
            // Set before Session.Initialize so that the result records the time of the ramp.
            maximalTime = MaximalPressure / DeltaPressure;
            return base.DoStart();
        }

        /// <summary>
        /// Identical pressure counts as a normal end in both handled modes. For any other stop
        /// mode, every stop condition aborts the test.
        /// </summary>
        protected override bool IsValidStopCondition(IAlgometerStatus status)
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

        protected override void LogResults()
        {
            var log = new System.Text.StringBuilder();
            log.AppendLine("RESULTS OF TEST [ " + Name + " ]");
            log.AppendLine(String.Format("  PDT: {0:0.00}kPa", result.PDT));
            log.AppendLine(String.Format("  PTT: {0:0.00}kPa", result.PTT));
            // PTL is logged in centimetres, while the two thresholds are in kPa.
            log.AppendLine(String.Format("  PTL: {0:0.00}cm", result.PTL));
            Log.Status(log.ToString());
        }
    }
}
