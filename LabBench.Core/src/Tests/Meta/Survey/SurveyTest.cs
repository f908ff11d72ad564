/*
 * Runs a list of survey questions as a test that needs no instruments and cannot be paused. A
 * single index marks the shown question, and an index equal to the question count means the survey
 * is done. DoStart binds every question to the shared result and jumps to the first question whose
 * condition holds. NextQuestion and PreviousQuestion move the index and skip questions whose
 * condition is false. On reaching the end the test goes pending, and the next advance accepts it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LabBench.Interface.Validation;
using System.Xml.Serialization;
using LabBench.Core.Setup;
using LabBench.Core.Tests.Meta.Survey.Questions;
using LabBench.Interface;

namespace LabBench.Core.Tests.Meta.Survey
{
    public class SurveyTest : Test
    {
        [XmlArray("content")]
        [XmlArrayItem("text", typeof(TextQuestion))]
        [XmlArrayItem("boolean", typeof(BooleanQuestion))]
        [XmlArrayItem("multiple-choice", typeof(MultipleChoiceQuestion))]
        [XmlArrayItem("numeric", typeof(NumericalQuestion))]
        [XmlArrayItem("likert", typeof(LikertQuestion))]
        [XmlArrayItem("list", typeof(BooleanListQuestion))]
        [XmlArrayItem("time", typeof(DateTimeQuestion))]
        [XmlArrayItem("instruction", typeof(InstructionQuestion))]
        public List<Question> Questions { get; } = new List<Question>();


        public IList<Question> GetAllQuestions() => Questions.AsReadOnly();

        public override RateParameter UpdateRate => new DeterministicRateParameter { Parameter = 1000 };

        public override bool PausePossible => false;

        public override TestType TestType => TestType.META_SURVEY;

        /// <summary>
        /// Position of the current question, from 0 to Questions.Count inclusive. The upper value
        /// stands for the finished survey.
        /// </summary>
        int index;

        SurveyResult result;

        public override LabBench.Core.Result CreateResult()
            => result = SurveyResult.Create(this);

        public override bool DiscardDataOnStart => false;

        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if(Questions.Count == 0)
            {
                result.Error<SurveyError>(ErrorGroup.TEST, SurveyError.NoQuestions, "Survey test [ " + ID + " ] does not contain any questions");
            }
            else
            {
                foreach(var question in Questions)
                {
                    question.Validate(result, this);
                }
            }
        }

        public bool NextPossible
        {
            get
            {
                // Checked first because Current is null once the index passes the last question.
                if (Completed)
                    return true;
                return Current.Completed;
            }
        }

        [XmlIgnore]
        public string NextLabel { get => Completed ? "Finish" : "Next"; }

        /// <summary>
        /// Activates questions from n onward and stops at the first whose condition holds; skipped
        /// ones are left with Condition false. For example, with three questions where only the
        /// last applies, GetNextQuestion(0) returns 2, and with none applying it returns 3, the
        /// finished state.
        /// </summary>
        public int GetNextQuestion(int n)
        {
            while (n < Questions.Count)
            {
                if (Questions[n].Activate())
                {
                    return n;
                }
                n++;
            }

            return n;
        }

        public void NextQuestion()
        {
            if (!Completed)
            {
                // The index moves only when the current question reports completion. Reaching the
                // end sets the test pending and switches the label to Finish.
                if (NextPossible)
                {
                    index = GetNextQuestion(index + 1);

                    if (Completed)
                    {
                        Pending();
                    }
                }
            }
            else
            {
                // A second advance on a finished survey accepts it, and DoAccept then marks the
                // stored result completed. If no question applied at start, the survey is already
                // finished and the first advance accepts it directly.
                Accept();
            }
        }

        public override void Advance()
            => NextQuestion();

        [XmlIgnore]
        public bool PreviousPossible
        {
            get
            {
                return index > 0 && Questions.GetRange(0, index).Or(q => q.Condition) && State == TestState.RUNNING;
            }
        }

        /// <summary>
        /// Steps back to the nearest earlier question whose last Condition was true, without
        /// evaluating any condition again. For example, from index 2 with question 1 skipped it
        /// stops at 0; if no earlier question qualifies it also ends at 0.
        /// </summary>
        public void PreviousQuestion()
        {
            while (index > 0)
            {
                index--;

                if (Questions[index].Condition)
                {
                    return;
                }
            }
        }

        [XmlIgnore]
        public Question Current { get => index < Questions.Count ? Questions[index] : null; }

        [XmlIgnore]
        public string Title { get => Current != null ? Current.Title : "Survey completed"; }

        [XmlIgnore]
        public string QuestionID { get => Current != null ? Current.ID : null; }

        [XmlIgnore]
        public bool Completed { get => index == Questions.Count; }

        public void Cancel() => Abort();

        public override void CollectInstruments(Result result) { }

        protected override bool DoStart()
        {
            // The result is taken from the session, replacing the one set by CreateResult. It must
            // be bound to every question before the first activation, because activating a
            // question may write an answer into it.
            result = Session.Initialize(this) as SurveyResult;

            Questions.ForEach(q => q.Initialize(this, result));

            index = GetNextQuestion(0);

            return true;
        }

        protected override bool DoAbort() => true;

        protected override bool DoAccept()
        {
            result.CompletedValue = true;
            return true;
        }

        public void NotifyRunning() => NotifyResultsUpdated(UpdateAction.RUNNING);

        /// <summary>
        /// Each answer is logged as its ID (an empty line when the ID is null), then its text, then
        /// a blank line.
        /// </summary>
        protected override void LogResults()
        {
            var builder = new StringBuilder();

            builder.AppendLine("Results [ " + ID + " ]");

            foreach(Answer answer in result.Answers)
            {
                builder.AppendLine(answer.ID ?? "");
                builder.AppendLine(answer.ToString());
                builder.AppendLine();
            }

            Log.Status(builder.ToString());
        }

        public override List<InstrumentDescriptor> GetRequiredDevices()
            => new List<InstrumentDescriptor> { };

        public override void ValidateExperimentalSetup(ValidationResultCollection result, ExperimentalSetup setup)
        { }

        protected override void DoInitializationExperimentalSetup(ExperimentalSetup setup, Session session)
        { }

        protected override bool DoActivate() => true;

        protected override bool DoPause() => true;

        protected override void DoRun() { }
    }
}
