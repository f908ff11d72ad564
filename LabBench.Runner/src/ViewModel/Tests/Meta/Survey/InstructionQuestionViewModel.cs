/*
 * Resolves an InstructionQuestion's instruction to an Asset from TestContext.Assets for the view.
 */
using LabBench.Core;
using LabBench.Core.Tests;
using LabBench.Core.Tests.Meta.Survey.Questions;
using Asset = LabBench.Core.Asset;

namespace LabBench.Runner.ViewModel.Tests.Meta.Survey
{
	public class InstructionQuestionViewModel: QuestionViewModel
    {
		/// <summary>
		/// The property pattern matches only a non-null Instruction; otherwise default is returned
		/// and Assets is not consulted.
		/// </summary>
		public Asset Asset => GetQuestion<InstructionQuestion>()?.Instruction is { } instruction ? TestContext.Assets[instruction] : default;

		public InstructionQuestionViewModel(SurveyViewModel owner, InstructionQuestion question) : base(owner, question)
        {
        }
    }
}
