/*
 * Defines a survey question made of several yes/no items, each with an ID and a question text
 * evaluated from a script through TextEngine. Validation reports an empty item list and any item
 * missing an ID or question text. Activation creates a BooleanListAnswer with every item false,
 * unless the result already holds an answer under this question's ID, and marks the question
 * completed at once. SetAnswer and GetAnswer then change or read single items of that stored
 * answer by item ID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class BooleanListQuestion : Question
    {


        public class BooleanListItem : IIdentifiable
		{
			[XmlAttribute("id")]
            public string ID { get; set; }

			/// <summary>
			/// The serialized form is the raw expression; Question evaluates it again on each read.
			/// </summary>
			[XmlAttribute("question")]
			public string QuestionScript { get => _question.Expression; set => _question.Expression = value; }

			[XmlIgnore]
			public string Question { get => _question.Evaluate(); }

			private readonly TextEngine _question = new TextEngine("Question");
		}

        [XmlElement("item")]
        public List<BooleanListItem> Items { get; } = new List<BooleanListItem>();

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
            if (Items.Count == 0)
            {
                result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoQuestions,
                    "Boolean List Question [ "+ ID + " ] in survey test [ " + test.ID + " ] does not contain any questions");
            }

			for (var i=0; i<Items.Count; i++)
			{
                var item = Items[i];
                // Items without an ID are named by position in messages, so the third item shows
                // as 2.
                var index = string.IsNullOrEmpty(item.ID) ? $"{i}" : item.ID; 

                if (string.IsNullOrEmpty(item.ID))
                {
                    result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoQuestionId,
                        "Item [ " + index + " ] in boolean list question [ " + ID + " ] in survey test [ " + test.ID + " ] does not have an ID");
                }

                if (string.IsNullOrEmpty(item.QuestionScript)) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoQuestionText, "Item [ " + index + " ] in boolean list question [ " + ID + " ] in survey test [ " + test.ID + " ] does not have a question");
            }
        }

        public override void DoActivate(object result)
        {
            // Keeping an existing answer means that activating the question again does not reset
            // earlier choices.
            if (!Result.Exists(ID))
            {
                var answer = new BooleanListAnswer(this);
                answer.ID = ID;
                Result.UpdateAnswer(answer);
            }
            // Completion is set on activation, so a list left all false still counts as answered.
            SetCompleted(true);
        }

        public void SetAnswer(string id, bool value)
        {
            var answer = Result.GetAnswer(ID) as BooleanListAnswer;
            // If no BooleanListAnswer is stored under this question's ID, the call changes nothing
            // and logs nothing.
            if (answer != null)
            {
                answer.UpdateValue(id, value);
                Log.Debug(string.Format("QUESTION [ {0} ] [ {1} ] = {2}", ID, id, value));
            }
        }

        public bool GetAnswer(string id)
        {
            var answer = Result.GetAnswer(ID) as BooleanListAnswer;
            if (answer != null)
            {
                return answer.GetValue(id);
            }
            // Returns false both for an item that is unset or unknown and when no answer exists.
            return false;
        }
    }
}
