/*
 * A survey item that only shows text. Activating it records a true answer and marks it completed,
 * so the survey can move on at once.
 */
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class InstructionQuestion : Question
    {
        public override void DoActivate(object result) 
        {
            SetAnswer(true);
        }

        public override void DoValidate(ValidationResultCollection result, SurveyTest test) { }

        public void SetAnswer(bool answer)
        {
            Result.UpdateAnswer(new InstructionAnswer { ID = ID, Data = answer });

            SetCompleted(true);
        }
    }
}
