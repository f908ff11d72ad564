/*
 * Holds a survey's answers and its completed and failed flags in XML form, with one element name
 * per answer type. Create returns the result already stored for the test when that result is a
 * SurveyResult, so a restarted survey keeps its answers. Questions then write through
 * UpdateAnswer, and GetData flattens everything into one export structure.
 */
using LabBench.Export;
using LabBench.Core.Tests.Meta.Survey.Questions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Meta.Survey
{
    public class SurveyResult : Result
    {
        [XmlIgnore]
        public override bool Completed { get => CompletedValue; }

        [XmlAttribute("completed")]
        public bool CompletedValue { get; set; }

        [XmlIgnore]
        public override bool Failed { get => FailedValue; }

        [XmlAttribute("failed")]
        public bool FailedValue { get; set; }

        public static SurveyResult Create(SurveyTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");

            // A stored result of another type is not reused. Instead a fresh result is built that
            // is neither completed nor failed.
            if(TestContext.ResultExists(test.ID))
            {
                SurveyResult result = TestContext.Results[test.ID] as SurveyResult;
                if (result != null)
                {
                    return result;
                }
            }

            return new SurveyResult()
            {
                ID = test.ID,
                CompletedValue = false,
                FailedValue = false
            };
        }

        [XmlElement("boolean", typeof(BooleanAnswer))]
        [XmlElement("multiple-choice", typeof(MultipleChoiceAnswer))]
        [XmlElement("numerical", typeof(NumericalAnswer))]
        [XmlElement("text", typeof(TextAnswer))]
        [XmlElement("likert", typeof(LikertAnswer))]
        [XmlElement("list", typeof(BooleanListAnswer))]
        [XmlElement("time", typeof(DateTimeAnswer))]
        [XmlElement("instruction", typeof(InstructionAnswer))]
        public List<Answer> Answers { get; } = new List<Answer>();

        public object this[string answerId]
        {
            get
            {
                var answer = GetAnswer(answerId);
                if (answer != null)
                    return answer.Value;
                return null;
            }
        }

        public Answer GetAnswer(string answerId)
        {
            // Empty or null IDs throw, so the indexer throws for them as well. An unknown ID
            // yields null, and the indexer then returns null too.
            if (String.IsNullOrEmpty(answerId))
                throw new ArgumentNullException("answerId");

            if (!Exists(answerId))
                return null;

            return Answers.Find(a => a.ID == answerId);
        }

        public bool Exists(string answerId)
            => Answers.Any(a => a.ID == answerId);

        internal void UpdateAnswer(Answer answer)
        {
            if (answer == null)
                throw new ArgumentNullException("answer");

            // Replacing keeps one answer per ID but moves it to the end: with answers a, b, c,
            // updating b gives a, c, new b.
            if (Exists(answer.ID))
            {
                Answers.Remove(GetAnswer(answer.ID));
                Answers.Add(answer);
            }
            else
            {
                Answers.Add(answer);
            }
        }

        public override LabBench.Export.DataObject GetData()
        {
            var data = new List<DataObject>();

            // Export order is the descriptor entries first, then one entry per answer in list
            // order.
            data.AddRange(GetDestriptor());

            foreach (var answer in Answers)
            {
                data.Add(answer.GetData());
            }

            return new DataStruct(ID, data);
        }
    }
}
