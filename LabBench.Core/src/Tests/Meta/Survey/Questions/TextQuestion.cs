/*
 * Asks for free text, optionally checked by a TextValidator that carries an expression and a help
 * text. Validation requires both when a validator is present and rejects a MaximalLength above
 * 32767. SetAnswer stores a TextAnswer and marks the question completed only for text the
 * validator accepts, or for any text when there is no validator.
 */
using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System.Diagnostics;
using System.Xml.Serialization;
namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class TextQuestion : Question
    {

        [XmlAttribute("maximal-length")]
        public int MaximalLength { get; set; }

        [XmlElement("validation")]
        public TextValidator Validator { get; set; }

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
            if (Validator != null)
            {
                if (string.IsNullOrEmpty(Validator.Expression)) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoValidationRule, "Text validator in question " + ID + " in survey test " + test.ID + " does not contain a validation rule");
                if (string.IsNullOrEmpty(Validator.Advice)) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoHelp, "Text validator in question " + ID + " in survey test " + test.ID + " does not contain a help text");
            }
            // Only the upper bound is checked, so zero or negative values pass validation.
            if (MaximalLength > 32767) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.InvalidTextValidationRule, string.Format("Maximal text in question {0} in survey test {1} is set to {2} which is higher than the maximal supported length 32767", ID, test.ID, MaximalLength));
        }

        public void SetAnswer(string answer)
        {
            if (Validator != null)
            {
                if (!Validator.IsValid(answer))
                {
                    // A rejected answer leaves the previously stored answer unchanged, but the
                    // question is marked not completed.
                    SetCompleted(false);
                    return;
                }
            }
            Result.UpdateAnswer(new TextAnswer() { ID = ID, Data = answer });
            SetCompleted(true);
            Log.Debug("QUESTION [ " + ID + " ] = " + answer);
        }

        public override void DoActivate(object result) 
        {
        }
	}
}
