/*
 * Exposes a boolean-list question's items to the view and forwards each item's answer to the
 * question, keyed by item id.
 */
using System.Collections.Generic;
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class BooleanListViewModel: QuestionViewModel
    {
		public List<BooleanListQuestion.BooleanListItem> Items => GetQuestion<BooleanListQuestion>()?.Items;

		/// <summary>
		/// When GetQuestion yields null, the answer is dropped silently.
		/// </summary>
		public void SetAnswer(string id, bool answer)
        {
            var q = GetQuestion<BooleanListQuestion>();
            q?.SetAnswer(id,answer);
        }

		public BooleanListViewModel(SurveyViewModel owner, BooleanListQuestion question) : base(owner, question)
        {
        }
    }
}
