/*
 * Builds a repeated on–off pressure program from a scripted pressure, scripted times and a
 * scripted count. The pressure is evaluated once in DoStart and kept in a property, whereas the
 * times and the count rerun their scripts on each read. CreateProgram reads the times once into
 * locals before its loop.
 */
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.TemporalSummation
{
    /// <summary>
    /// Gives NumberOfStimuli pressure stimuli on the primary cuff, or on both cuffs, each held for
    /// TimeOn and followed by TimeOff at zero pressure, while the VAS is recorded throughout.
    /// </summary>
    public class AlgometryTemporalSummationTest : AlgometryProgramTest<AlgometryTemporalSummationResult>
    {
        /// <summary>
        /// Stays 0 until DoStart evaluates the script.
        /// </summary>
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

        /// <summary>
        /// Each read runs both the t-on and the t-off scripts.
        /// </summary>
        [XmlIgnore]
        public double Period => TimeOn + TimeOff;

        [XmlAttribute("number-of-stimuli")]
        public string NumberOfStimuliScript { get => _numberOfStimuliScript.Script; set => _numberOfStimuliScript.Script = value; }
        private readonly CalculatedParameter<int> _numberOfStimuliScript = new CalculatedParameter<int>();

        [XmlIgnore]
        public int NumberOfStimuli { get => _numberOfStimuliScript.Execute("number-of-stimuli"); }

        /// <summary>
        /// Example: 5 stimuli with 1 s on and 2 s off give 5 × 3 = 15 s. One read runs the count
        /// script once and each time script once.
        /// </summary>
        public override double MaximalTime => NumberOfStimuli * Period;

        public override TestType TestType => TestType.ALGOMETRY_TEMPORAL_SUMMATION;

        public override Result CreateResult() => AlgometryTemporalSummationResult.Create(this);

        /// <summary>
        /// The program holds two steps per stimulus, so 5 stimuli give 10 instructions, and a count
        /// of 0 or less gives an empty program. The count script runs again on every loop test.
        /// </summary>
        public override List<Instruction> CreateProgram()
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
            return base.DoStart();
        }

        protected override void LogResults()
        {
            var log = new System.Text.StringBuilder();
            log.AppendLine("RESULTS OF TEST [ " + Name + " ]");
            // Responses are printed with two decimals, separated by semicolons.
            log.AppendLine("  Responses: " + String.Join("; ", Array.ConvertAll(result.Responses, r => r.ToString("0.00"))));
            Log.Status(log.ToString());
        }
    }
}
