/*
 * Validates each entered number, shows the validator's advice through Error, and stores the
 * answer. It also lets the view check for a stored answer or advance the owning survey.
 */
using LabBench.Core.Tests.Meta.Survey.Questions;
using LabBench.Core.Tests.Meta.Survey;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class NumericViewModel: QuestionViewModel
    {
        private NumericalQuestion Current => GetQuestion<NumericalQuestion>();

        private string _error;

        public string Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

		public void SetAnswer(double answer)
        {
            var q = Current;
            if (q != null)
            {
                if (q.Validator != null)
                {
                    var v = q.Validator;
                    // An invalid value is still stored below. Error carries the validator's
                    // advice, or an empty string for valid input.
                    Error = !v.IsValid(answer) ? v.Advice : "";
                }
                q.SetAnswer(answer);
            }
        }

		public bool AnswerExists()
        {
            // The survey's result is looked up in the session by the current test's ID. The method
            // returns true only when an entry for QuestionID exists and is a NumericalAnswer.
            var result = Owner.Current.Session[Owner.Current.ID] as SurveyResult;
            if (result == null)
                return false;
            if (!result.Exists(QuestionID))
                return false;
            return result[QuestionID] is NumericalAnswer;
        }

		public bool NextEnabled => Owner.NextEnabled;

		public void Next()
        {
            if (Owner.NextEnabled)
                Owner.Next();
        }

		public NumericViewModel(SurveyViewModel owner, NumericalQuestion question) : base(owner, question)
        {
        }
    }
}
