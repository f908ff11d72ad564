/*
 * Defines a single yes/no survey question whose true and false labels are script expressions
 * evaluated each time they are read. Validation requires both label scripts. SetAnswer replaces
 * the stored answer with a new BooleanAnswer, marks the question completed and logs the value;
 * activation does nothing.
 */
using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System;
using System.Diagnostics;
using System.Xml.Serialization;
namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class BooleanQuestion : Question
    {
		/// <summary>
		/// The serialized form is the raw expression; TrueLabel evaluates it on every read.
		/// </summary>
		[XmlAttribute("true-label")]
		public string TrueLabelScript { get => _trueLabel.Expression; set => _trueLabel.Expression = value; }

		[XmlIgnore]
		public string TrueLabel { get => _trueLabel.Evaluate(); }

		[XmlAttribute("false-label")]
		public string FalseLabelScript { get => _falseLabel.Expression; set => _falseLabel.Expression = value; }

		[XmlIgnore]
		public string FalseLabel { get => _falseLabel.Evaluate(); }

		private readonly TextEngine _trueLabel = new TextEngine("TrueLabel");
		private readonly TextEngine _falseLabel = new TextEngine("FalseLabel");

        

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
            if (string.IsNullOrEmpty(TrueLabelScript)) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoTrueLabel, "Boolean question [ " + ID + " ] in survey test [ " + test.ID + " ] does not contain a label for the true option");
            if (string.IsNullOrEmpty(FalseLabelScript)) result.Error(ErrorGroup.BAD_CONFIGURATION, SurveyError.NoFalseLabel, "Boolean question [ " + ID + " ] in survey test [ " + test.ID + " ] does not contain a label for the false option");
        }

        public void SetAnswer(bool answer)
        {
            // Each call stores a new answer object under the question ID instead of changing the
            // old one.
            Result.UpdateAnswer(new BooleanAnswer() { ID = ID, Data = answer });
            SetCompleted(true);
            Log.Debug(string.Format("QUESTION [ {0} ] = {1}", ID, answer));
        }

        public override void DoActivate(object result) 
        {
        }
    }
}
