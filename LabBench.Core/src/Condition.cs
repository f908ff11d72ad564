/*
 * Pairs a boolean script expression with help text for the operator. Both are held in scripting
 * objects and exposed as XML attributes, Evaluate runs the expression and FormatHelp renders the
 * help.
 */
using LabBench.Core.Scripting;
using LabBench.Interface.Validation;
using System.Xml.Serialization;

namespace LabBench.Core {
    public class Condition {
        [XmlAttribute("expression")]
        public string ExpressionString { get => _condition.Script; set => _condition.Script = value; }

        [XmlAttribute("help")]
        public string HelpString { get => _text.Expression; set => _text.Expression = value; }

        private readonly CalculatedParameter<bool> _condition = new CalculatedParameter<bool>();
        private readonly TextEngine _text = new TextEngine("Condition_HelpString");

        public void Validate(ValidationResultCollection result, string testId) {
            result.Enter("Condition");
            // Both checks run independently, so a condition missing both parts reports two errors.
            if (string.IsNullOrEmpty(_condition.Script))
                result.Error(ErrorGroup.ExperimentSetupError, TestError.NoExpressionInCondition, "Test condition in test " + testId + " has no expression to evaluate");
            if (string.IsNullOrEmpty(_text.Expression))
                result.Error(ErrorGroup.ExperimentSetupError, TestError.NoHelpInCondition, "Test condition in test " + testId + " has no help to aid the operator");
            result.Leave();
        }

        public bool Evaluate() => _condition.Execute("condition_expression");

        public string FormatHelp() => _text.Evaluate();
    }
}
