/*
 * Shows one survey question to the view and reads its answer from the survey result stored in the
 * session under the owning survey test's ID. Each subclass gets its typed question through
 * GetQuestion. Completed and GetAnswer both go through Result, so each read looks up the session
 * entry again instead of keeping a copy.
 */
using System;
using LabBench.Core.Tests.Meta.Survey;
using LabBench.Interface;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
    public abstract class QuestionViewModel : ViewModelBase
    {
        private readonly SurveyViewModel _owner;

        protected SurveyViewModel Owner
        {
            get { return _owner; }
        }

        private readonly Question _question;

        /// <summary>
        /// Returns null when the stored question is not of type T, so a subclass asking for the
        /// wrong question type gets null rather than an exception.
        /// </summary>
        protected T GetQuestion<T>() where T : class
        {
            return _question as T;
        }



        public SurveyResult Result
        {
            get
            {
                // The session entry is looked up on each access. An entry that is not a
                // SurveyResult throws InvalidOperationException, and the message names the entry's
                // actual type.
                if (Owner.Current.Session[Owner.Current.ID] is SurveyResult result)
                {
                    return result;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Invalid result: {0}", Owner.Current.Session[Owner.Current.ID].GetType()));
                }
            }
        }

        public string Instruction
        {
            get { return _question.Instruction; }
        }

        public string QuestionID
        {
            get { return _question.ID; }
        }

        public QuestionViewModel(SurveyViewModel owner, Question question)
        {
            _owner = owner;
            _question = question;
        }

        public bool Completed
        {
            get {
                return Result.Exists(_question.ID);
            }
        }

        public object GetAnswer()
        {
            // An unanswered question returns null, so callers must treat null as "no answer yet".
            if (!Result.Exists(QuestionID))
            {
                Log.Debug("No answer is recorded for question [ " + QuestionID + " ]");
                return null;
            }

            object answer = Result[QuestionID];

            Log.Debug(string.Format("### GetAnswer() => Question [ {0}] Type: {1} = {2}", QuestionID, answer.GetType(), answer.ToString()));
            return Result[QuestionID];
        }

    }
}
