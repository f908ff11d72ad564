using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StaticTemporalSummation
{
    /// <summary>
    /// Constant-pressure test: one step at the scripted pressure for the scripted duration on the
    /// primary cuff, optionally mirrored on the second cuff, while the VAS is recorded throughout.
    /// </summary>
    public class AlgometryStaticTemporalSummationTest : AlgometryProgramTest<AlgometryStaticTemporalSummationResult>
    {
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

        /// <summary>
        /// The test lasts no longer than the single step.
        /// </summary>
        public override double MaximalTime => StimulusDuration;

        public override TestType TestType => TestType.ALGOMETRY_STATIC_TEMPORAL_SUMMATION;

        public override Result CreateResult() => AlgometryStaticTemporalSummationResult.Create(this);

        public override List<Instruction> CreateProgram()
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
            return base.DoStart();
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
