/*
 * Defines a multiple-choice question whose choices are text scripts evaluated on read. Validation
 * requires at least one choice. SetAnswer stores the answer as an integer in a
 * MultipleChoiceAnswer, marks the question completed and logs it; activation does nothing.
 */
using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class MultipleChoiceQuestion : Question
    {
        public class Choice
        {
            [XmlAttribute("value")]
			public string ValueScript { get => _value.Expression; set => _value.Expression = value; }

			[XmlIgnore]
			public string Value { get => _value.Evaluate(); }

			private readonly TextEngine _value = new TextEngine("Value");
		}

        [XmlElement("choice")]
        public List<Choice> Choices { get; } = new List<Choice>();

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
            if (Choices.Count == 0) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoChoices, "Multiple choice question [ "+ ID + " ] in survey test [ " + test.ID + " ] does not contain any choices");
        }

        /// <summary>
        /// The integer is stored as given; it is not checked against the range of Choices here.
        /// </summary>
        public void SetAnswer(int answer)
        {
            Result.UpdateAnswer(new MultipleChoiceAnswer() { ID = ID, Data = answer });
            SetCompleted(true);
            Log.Debug(String.Format("QUESTION [ {0} ] = {1}", ID, answer));
        }

        public override void DoActivate(object result) 
        {
        }
	}
}
