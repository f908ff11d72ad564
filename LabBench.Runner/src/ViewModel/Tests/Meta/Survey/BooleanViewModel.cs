/*
 * Supplies the labels for the true and false options and passes the chosen value straight to the
 * wrapped BooleanQuestion.
 */
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class BooleanViewModel: QuestionViewModel
    {
		/// <summary>
		/// Both labels read as null when GetQuestion yields null.
		/// </summary>
		public string TrueLabel => GetQuestion<BooleanQuestion>()?.TrueLabel;
		public string FalseLabel => GetQuestion<BooleanQuestion>()?.FalseLabel;

		public void SetAnswer(bool answer)
        {
            var q = GetQuestion<BooleanQuestion>();
            q.SetAnswer(answer);
        }

		public BooleanViewModel(SurveyViewModel owner, BooleanQuestion question) : base(owner, question)
        {
        }
    }
}
