/*
 * Base for one survey question whose title, instruction and show-condition are script expressions
 * read from XML attributes. A SurveyTest calls Initialize to bind the question to itself and to
 * the shared SurveyResult, then calls Activate each time the question is reached. Activate
 * evaluates the condition, keeps the outcome in Condition, and runs the subclass DoActivate only
 * when it is true. Subclasses report completion through SetCompleted, which also makes the test
 * publish an update, and they add their own checks through DoValidate.
 */
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Meta.Survey
{
    public abstract class Question : IIdentifiable
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        readonly private TextEngine _title = new TextEngine("title");

        [XmlAttribute("title")]
        public string TitleScript { get => _title.Expression; set => _title.Expression = value; }

        [XmlIgnore]
        public string Title { get => _title.Evaluate(); }

        readonly private TextEngine _instruction = new TextEngine("instruction");

        [XmlAttribute("instruction")]
        public string InstructionScript { get => _instruction.Expression; set => _instruction.Expression = value; }

        [XmlIgnore]
        public string Instruction { get => _instruction.Evaluate(); }

        readonly private CalculatedParameter<bool> _conditionScript = new CalculatedParameter<bool>();

        [XmlAttribute("condition")]
        public string ConditionScript { get => _conditionScript.Script; set => _conditionScript.Script = value; }

        /// <summary>
        /// Holds the outcome of the most recent Activate. The survey reads it when stepping back,
        /// so a question that was never activated keeps false.
        /// </summary>
        [XmlIgnore]
        public bool Condition { get; private set; }

        public abstract void DoValidate(ValidationResultCollection result, SurveyTest test);

        public abstract void DoActivate(object result);

        private bool _completed;

        [XmlIgnore]
        public bool Completed { get => _completed; }

        /// <summary>
        /// Initialize must have set the test first, because every change is pushed to the test as a
        /// running update.
        /// </summary>
        protected void SetCompleted(bool value)
        {
            _completed = value;
            Test.NotifyRunning();
        }

        private SurveyResult _result;

        protected SurveyResult Result { get => _result; }

        private SurveyTest _test;

        protected SurveyTest Test { get => _test; }

        public void Initialize(SurveyTest test, SurveyResult result)
        {
            _test = test;
            _result = result;

            // The test is stored before this call because SetCompleted notifies it. A question
            // resumes as completed exactly when the whole stored result is.
            SetCompleted(result.Completed);
        }

        public void Validate(ValidationResultCollection result, SurveyTest test)
        {
            result.Enter("Question");

            // Without an ID the error is reported once, and the title, instruction and subclass
            // checks are skipped, since their messages name the ID.
            if (String.IsNullOrEmpty(ID))
            {
                result.Error<SurveyError>(ErrorGroup.TEST, SurveyError.NoId, "A question in the survey test [ " + test.ID + " ] does not have an ID");
                result.Leave();
            }
            else
            {
                result.Push(ID);

                if (String.IsNullOrEmpty(TitleScript))
                    result.Error<SurveyError>(ErrorGroup.TEST, SurveyError.NoTitle, "Question [ " + ID + " ] in the survey test [ " + test.ID + " ] does not have a Title");

                if (String.IsNullOrEmpty(InstructionScript))
                    result.Error<SurveyError>(ErrorGroup.TEST, SurveyError.NoInstruction, "Question [ " + ID + " ] in the survey test [ " + test.ID + " ] does not have an Instruction");

                DoValidate(result, test);

                result.Leave();
            }
        }

        public bool Activate()
        {
            // An empty condition means the question is always shown; otherwise the script decides.
            // For example, a script yielding false skips the question, and DoActivate does not
            // run.
            Condition = String.IsNullOrEmpty(ConditionScript) || _conditionScript.Execute("condition");

            if (Condition)
            {
                DoActivate(Result);
            }

            return Condition;
        }
    }
}
