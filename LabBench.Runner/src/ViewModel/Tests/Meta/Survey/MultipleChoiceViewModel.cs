/*
 * Presents a multiple-choice question to the view as plain strings and forwards the selected
 * integer answer to it.
 */
using System.Collections.Generic;
using System.Linq;
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class MultipleChoiceViewModel: QuestionViewModel
    {
        public void SetAnswer(int answer) => GetQuestion<MultipleChoiceQuestion>().SetAnswer(answer);

		/// <summary>
		/// Each read builds a new read-only list of the choices' Value strings.
		/// </summary>
		public IList<string> Choices => GetQuestion<MultipleChoiceQuestion>().Choices.Select(c=>c.Value).ToList().AsReadOnly();

		public MultipleChoiceViewModel(SurveyViewModel owner, MultipleChoiceQuestion question) : base(owner, question)
        {
        }
    }
}
