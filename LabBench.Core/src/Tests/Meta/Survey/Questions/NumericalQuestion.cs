/*
 * Asks for a number, optionally checked by a NumberValidator. Validation only warns when the
 * validator's maximum is below its minimum. SetAnswer stores a NumericalAnswer and marks the
 * question completed only when the value passes the validator, or when no validator is set.
 */
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System;
using System.Diagnostics;
using System.Xml.Serialization;
namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class NumericalQuestion : Question
    {
        [XmlElement("validation")]
        public NumberValidator Validator { get; set; }

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
            if (Validator != null)
            {
                if (Validator.Maximum < Validator.Minimum) result.Warning(ErrorGroup.BAD_CONFIGURATION, SurveyError.InvalidNumericalValidationRule, "In question " + ID + " in survey test " + test.ID + " the maximal allowed value is smaller than the mimimum allowed value");
            }
        }

        public void SetAnswer(double answer)
        {
            if (Validator != null)
            {
                if (!Validator.IsValid(answer))
                {
                    // A rejected value leaves any earlier stored answer in place while the
                    // question is marked not completed.
                    SetCompleted(false);
                    return;
                }
            }
            Result.UpdateAnswer(new NumericalAnswer() { ID = ID, Data = answer });
            SetCompleted(true);
            Log.Debug(String.Format("QUESTION [ {0} ] = {1}", ID, answer));
        }

        public override void DoActivate(object result) 
        {

        }
	}
}
