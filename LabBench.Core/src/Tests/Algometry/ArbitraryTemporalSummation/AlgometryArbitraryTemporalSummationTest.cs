using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Algometry;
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
    public class AlgometryArbitraryTemporalSummationTest : AlgometryProgramTest<AlgometryArbitraryTemporalSummationResult>
    {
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

        public override double MaximalTime => TimeOn.Sum() + TimeOff.Sum();

        public override TestType TestType => TestType.ALGOMETRY_ARBITRARY_TEMPORAL_SUMMATION;

        public override Result CreateResult() => AlgometryArbitraryTemporalSummationResult.Create(this);

        public override List<Instruction> CreateProgram()
        {
            var program = new List<Instruction>();
            for (int i = 0; i < StimulationPressureValues.Count; i++)
            {
                program.Add(Instruction.Step(StimulationPressureValues[i].Value, TimeOnValues[i].Value));
                program.Add(Instruction.Step(0, TimeOffValues[i].Value));
            }
            return program;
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
