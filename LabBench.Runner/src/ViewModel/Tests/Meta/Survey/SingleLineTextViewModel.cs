/*
 * Handles a single-line text question: it exposes the maximal length, validates typed text into
 * Error, stores the text, and advances the owning survey when the survey allows.
 */
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class SingleLineTextViewModel: QuestionViewModel
    {
        private TextQuestion Current => GetQuestion<TextQuestion>();
        public int MaximalLength => Current.MaximalLength;
        private string _error;

        public string Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        public bool NextEnabled => Owner.NextEnabled;



		public void SetAnswer(string answer)
        {
            var q = GetQuestion<TextQuestion>();
            if (q != null)
            {
                if (q.Validator != null)
                {
                    var v = q.Validator;
                    // Text that fails validation is still stored. Error holds the advice, or an
                    // empty string once the text is valid.
                    Error = !v.IsValid(answer) ? v.Advice : "";
                }
                q.SetAnswer(answer);
            }
        }

		public SingleLineTextViewModel(SurveyViewModel owner, TextQuestion question) : base(owner, question)
        {
        }

        /// <summary>
        /// Guarded by NextEnabled, which mirrors the owner's flag.
        /// </summary>
        public void Next()
        {
            if (NextEnabled)
                Owner.Next();
        }
}
}
