/*
 * Drives a survey screen. The constructor wraps each question of the current survey test in a view
 * model that matches its question type, and UpdateModel copies the test's title, navigation flags,
 * next label and current question ID into bindable properties. Previous and Next move the test and
 * then raise its running notification, and every lifecycle override calls UpdateModel, so the
 * displayed state follows the test instead of being set directly. Only the constructor adds to the
 * question list, and it is handed out read-only.
 */
using System;
using System.Collections.Generic;
using LabBench.Core.Tests.Meta.Survey;
using LabBench.Core.Tests.Meta.Survey.Questions;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
    public class SurveyViewModel : TestViewModel
    {
        private readonly List<QuestionViewModel> questionViews = new List<QuestionViewModel>();

        internal SurveyTest Current
        {
            get
            {
                return Convert<SurveyTest>();
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            private set { SetProperty(ref _title, value, "Title"); }
        }

        private bool _previousEnabled;
        public bool PreviousEnabled
        {
            get { return _previousEnabled; }
            private set { SetProperty(ref _previousEnabled, value, "PreviousEnabled"); }
        }

        private bool _nextEnabled;
        public bool NextEnabled
        {
            get { return _nextEnabled; }
            private set { SetProperty(ref _nextEnabled, value, "NextEnabled"); }
        }

        private string _nextLabel;
        public string NextLabel
        {
            get { return _nextLabel; }
            private set { SetProperty(ref _nextLabel, value, "NextLabel"); }
        }

        private string _questionId;
        public string QuestionID
        {
            get { return _questionId; }
            private set { SetProperty(ref _questionId, value, "QuestionID"); }
        }

        public IList<QuestionViewModel> QuestionViews
        {
            get { return questionViews.AsReadOnly(); }
        }

        public SurveyViewModel(LabBench.Core.Test test, SessionViewModel model) : base(test, model)
        {
            // The type checks run in order and the first match wins. A question whose type matches
            // none of them gets no view model and does not appear in QuestionViews.
            foreach (var q in Current.GetAllQuestions())
            {

                if (q is NumericalQuestion)
                {
                    questionViews.Add(new NumericViewModel(this, (q as NumericalQuestion)));
                }
                else if (q is BooleanQuestion)
                {
                    questionViews.Add(new BooleanViewModel(this, (q as BooleanQuestion)));
                }
                else if (q is MultipleChoiceQuestion)
                {
                    questionViews.Add(new MultipleChoiceViewModel(this, (q as MultipleChoiceQuestion)));
                }
                else if (q is TextQuestion)
                {
                    questionViews.Add(new SingleLineTextViewModel(this, (q as TextQuestion)));
                }
                else if (q is LikertQuestion)
                {
                    questionViews.Add(new LikertViewModel(this, (q as LikertQuestion)));
                }
                else if (q is BooleanListQuestion blq)
                {
                    questionViews.Add(new BooleanListViewModel(this, blq));
                }
                else if (q is DateTimeQuestion dateTimeQuestion)
                {
                   questionViews.Add(new DateTimeViewModel(this, dateTimeQuestion));
                }
                else if (q is InstructionQuestion instructionQuestion)
                {
                   questionViews.Add(new InstructionQuestionViewModel(this, instructionQuestion));
                }
            }



            // Run once at the end so the bindable properties hold the test's state before any
            // lifecycle event arrives.
            UpdateModel();
        }

        /// <summary>
        /// Navigation moves the test and then reports it running, so the lifecycle event calls
        /// UpdateModel for the question now shown.
        /// </summary>
        internal void Previous()
        {
            Current.PreviousQuestion();
            Current.NotifyRunning();
        }

        /// <summary>
        /// Same order as Previous: the test must move before NotifyRunning, so the refresh that the
        /// notification triggers reads the new question.
        /// </summary>
        internal void Next()
        {
            Current.NextQuestion();
            Current.NotifyRunning();
        }

        private void UpdateModel()
        {
            // Title is cleared first so that, if reading Current.Title throws, the swallowed
            // exception leaves an empty title rather than the previous question's title.
            Title = "";

            try
            {
                Title = Current.Title;
            }catch { }

            // The navigation flags and label come from the test each time, so the buttons reflect
            // the test's own rules for the current question.
            NextEnabled = Current.NextPossible;
            NextLabel = Current.NextLabel;
            PreviousEnabled = Current.PreviousPossible;
            QuestionID = Current.QuestionID;
        }

        /// <summary>
        /// Focus and every lifecycle event refresh the same set of properties, so the shown state
        /// does not depend on which event arrived.
        /// </summary>
        protected override void DoFocus() => UpdateModel();

        protected override void OnAborted() => UpdateModel();

        protected override void OnAccepted() => UpdateModel();

        protected override void OnPaused() => UpdateModel();

        protected override void OnPending() => UpdateModel();

        protected override void OnRestarted() => UpdateModel();

        protected override void OnRun() => UpdateModel();

        protected override void OnStarted() => UpdateModel();
    }
}
