/*
 * Defines a Likert-scale question as a list of choices, each pairing an integer value with a label
 * script that is evaluated on read. Validation checks nothing and activation does nothing.
 * SetAnswer stores a LikertAnswer with the chosen value, marks the question completed and logs it.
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
    public class LikertQuestion : Question
    {
        public class LikertChoice
        {
            /// <summary>
            /// The stored answer is this integer, not the label text.
            /// </summary>
            [XmlAttribute("value")]
            public int Value { get; set; }

            [XmlAttribute("label")]
			public string LabelScript { get => _label.Expression; set => _label.Expression = value; }

			public string Label { get => _label.Evaluate(); }

			private readonly TextEngine _label = new TextEngine("Label");
		}

        [XmlElement("choice")]
        public List<LikertChoice> Choices { get; } = new List<LikertChoice>();

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
        }

        public void SetAnswer(int answer)
        {
            Result.UpdateAnswer(new LikertAnswer() { ID = ID, Data = answer });
            SetCompleted(true);
            Log.Debug(String.Format("QUESTION [ {0} ] = {1}", ID, answer));
        }

        public override void DoActivate(object result) 
        {
        }

        /// <summary>
        /// Returns an empty string when no answer exists; otherwise it returns whatever Result[ID]
        /// yields, cast with as, which gives null for anything that is not a string.
        /// </summary>
        public string GetAnswer()
        {
            if (Result.Exists(ID))
            {
                return Result[ID] as string;
            }
            return "";
        }
	}
}
