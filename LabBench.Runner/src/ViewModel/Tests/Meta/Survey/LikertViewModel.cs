using System.Collections.Generic;
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class LikertViewModel: QuestionViewModel
    {
		public IList<LikertQuestion.LikertChoice> Choices => GetQuestion<LikertQuestion>().Choices;

		/// <summary>
		/// The choice's value is passed on as given; this view model never compares it against Choices.
		/// </summary>
		public void SetAnswer(int answer)
        {
            var q = GetQuestion<LikertQuestion>();
            q?.SetAnswer(answer);
        }

		public LikertViewModel(SurveyViewModel owner, LikertQuestion question) : base(owner, question)
        {
        }
    }
}
