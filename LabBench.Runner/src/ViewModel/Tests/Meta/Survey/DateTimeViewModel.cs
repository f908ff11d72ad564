/*
 * Gives the view the question's date format string and forwards a picked DateTime to the wrapped
 * DateTimeQuestion.
 */
using System;
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class DateTimeViewModel: QuestionViewModel
    {
		public string Format => GetQuestion<DateTimeQuestion>()?.Format;

		/// <summary>
		/// Does nothing when GetQuestion yields null.
		/// </summary>
		public void SetAnswer(DateTime answer)
        {
            var q = GetQuestion<DateTimeQuestion>();
            q?.SetAnswer(answer);
        }


		public DateTimeViewModel(SurveyViewModel owner, DateTimeQuestion question) : base(owner, question)
        {
        }
    }
}
