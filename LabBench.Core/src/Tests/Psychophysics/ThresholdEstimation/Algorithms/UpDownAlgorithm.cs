/*
 * Configures an up-down staircase threshold estimate from XML, where most settings are script
 * expressions kept as text until use. Initialize evaluates every script and copies the results,
 * together with the plain enum and boolean settings and the optional psychometric function, into
 * one UpDownMethod instance, then starts it. After that, each Iterate passes a yes/no response to
 * the same instance, and Completed and Estimate read its state. Because the scripts run only in
 * Initialize, a later change to their inputs does not reach an estimate already under way.
 */
using LabBench.Core.Scripting;
using LabBench.Core.Setup;
using LabBench.Interface.Validation;
using LabBench.Psychophysics;
using LabBench.Psychophysics.Estimation.UpDown;
using LabBench.Psychophysics.Function;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation.Algorithms
{
    public class UpDownAlgorithm : EstimationAlgorithm
    {
        /// <summary>
        /// A single method instance is reused across Initialize calls, and each Initialize
        /// overwrites all of its settings before Setup.
        /// </summary>
        readonly private UpDownMethod method = new UpDownMethod();

        [XmlAttribute("up-rule")]
        public string Up { get => up.Script; set => up.Script = value; }

        readonly private CalculatedParameter<double> up = new CalculatedParameter<double>();

        [XmlAttribute("down-rule")]
        public string Down { get => down.Script; set => down.Script = value; }

        readonly private CalculatedParameter<double> down = new CalculatedParameter<double>();

        [XmlAttribute("step-size-up")]
        public string StepSizeUp { get => stepSizeUp.Script; set => stepSizeUp.Script = value; }

        readonly private CalculatedParameter<double> stepSizeUp = new CalculatedParameter<double>();

        [XmlAttribute("step-size-down")]
        public string StepSizeDown { get => stepSizeDown.Script; set => stepSizeDown.Script = value; }

        readonly private CalculatedParameter<double> stepSizeDown = new CalculatedParameter<double>();

        [XmlAttribute("step-size-type")]
        public UpDownMethod.StepType StepSizeType { get; set; } = UpDownMethod.StepType.ABSOLUTE;

        [XmlAttribute("start-intensity")]
        public string StartIntensity { get => startIntensity.Script; set => startIntensity.Script = value; }

        readonly private CalculatedParameter<double> startIntensity = new CalculatedParameter<double>();

        [XmlAttribute("step-size-reduction")]
        public string StepSizeReduction { get => stepSizeReduction.Script; set => stepSizeReduction.Script = value; }

        readonly private CalculatedParameter<double> stepSizeReduction = new CalculatedParameter<double>();

        [XmlAttribute("max-step-size-reduction")]
        public string MaxStepSizeReduction { get => maxStepSizeReduction.Script; set => maxStepSizeReduction.Script = value; }

        readonly private CalculatedParameter<double> maxStepSizeReduction = new CalculatedParameter<double>();

        [XmlAttribute("max-intensity")]
        public string MaxIntensity { get => maxIntensity.Script; set => maxIntensity.Script = value; }

        readonly private CalculatedParameter<double> maxIntensity = new CalculatedParameter<double>();

        [XmlAttribute("min-intensity")]
        public string MinIntensity { get => minIntensity.Script; set => minIntensity.Script = value; }

        readonly private CalculatedParameter<double> minIntensity = new CalculatedParameter<double>();

        [XmlAttribute("stop-criterion")]
        public UpDownMethod.StopCriterionType StopCriterion { get; set; } = UpDownMethod.StopCriterionType.REVERSALS;

        [XmlAttribute("stop-rule")]
        public string StopRule { get => stopRule.Script; set => stopRule.Script = value; }

        readonly private CalculatedParameter<double> stopRule = new CalculatedParameter<double>();

        [XmlAttribute("skip-rule")]
        public string SkipRule { get => skipRule.Script; set => skipRule.Script = value; }

        readonly private CalculatedParameter<double> skipRule = new CalculatedParameter<double>();

        [XmlAttribute("terminate-on-limit-reached")]
        public bool TerminateOnLimit { get; set; } = true;

        /// <summary>
        /// Left null when no function element is present; it is passed to the method as is.
        /// </summary>
        [XmlElement("gumbel", typeof(Gumbel))]
        [XmlElement("hyperbolic-secant", typeof(HyperbolicSecant))]
        [XmlElement("logistics", typeof(Logistic))]
        [XmlElement("log-quick", typeof(LogQuick))]
        [XmlElement("normal", typeof(Normal))]
        [XmlElement("quick", typeof(Quick))]
        [XmlElement("weibull", typeof(Weibull))]
        public PsychometricFunction Function { get; set; }

        /// <summary>
        /// Defaults are given as scripts, so any attribute missing from the XML still evaluates.
        /// Each default can be overridden by a literal or an expression.
        /// </summary>
        public UpDownAlgorithm()
        {
            Up = "1";
            Down = "1";
            StepSizeUp = "0.06";
            StepSizeDown = "0.06";
            StepSizeReduction = "0.0";
            MaxStepSizeReduction = "1.0";
            StepSizeType = UpDownMethod.StepType.ABSOLUTE;
            StopCriterion = UpDownMethod.StopCriterionType.REVERSALS;
            StopRule = "5";
            SkipRule = "0";
            StartIntensity = "0.05";
            MaxIntensity = "1";
            MinIntensity = "0";
            TerminateOnLimit = true;
        }

        // IContinuousEstimation

        public override PsychometricFunction Estimate => method?.Estimate;

        public override bool Completed => method != null && method.Completed;

        public override double Initialize()
        {
            // Rules are evaluated as doubles and truncated toward zero, so a script yielding 2.7
            // gives 2 and one yielding -0.5 gives 0.
            method.Up = (int)up.Execute("up-rule");
            method.Down = (int)down.Execute("down-rule");
            method.StepSizeUp = stepSizeUp.Execute("step-size-up");
            method.StepSizeDown = stepSizeDown.Execute("step-size-down");
            method.StepSizeReduction = stepSizeReduction.Execute("step-size-reduction");
            method.MaxStepSizeReduction = maxStepSizeReduction.Execute("max-step-size-reduction");
            // Stop and skip rules are truncated the same way. With the defaults, the stop rule is
            // 5 under the REVERSALS criterion and the skip rule is 0.
            method.StopRule = (int)stopRule.Execute("stop-rule");
            method.SkipRule = (int)skipRule.Execute("skip-rule");
            method.StartIntensity = startIntensity.Execute("start-intensity");
            method.MaxIntensity = maxIntensity.Execute("max-intensity");
            method.MinIntensity = minIntensity.Execute("min-intensity");
            method.StepSizeType = StepSizeType;
            method.StopCriterion = StopCriterion;
            method.TerminateOnLimit = TerminateOnLimit;
            method.Function = Function;

            // Setup runs last so the method starts with every setting above, and its return value
            // is handed back unchanged.
            return method.Setup();
        }

        /// <summary>
        /// Must follow Initialize so the method carries the evaluated settings. Each response goes
        /// straight to the method, and its return value is passed back as is.
        /// </summary>
        public override double Iterate(bool response) => method.Iterate(response);
    }
}
