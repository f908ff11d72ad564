using System;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Meta.Survey
{
    /// <summary>
    /// Type of errors that can occur when initializing a survey test.
    /// </summary>
    public enum SurveyError
    {
        /// <summary>
        /// Starts at 0, so NoId is the default; appending new members keeps existing numbers
        /// stable.
        /// </summary>
        NoId = 0,
        NoTitle,
        NoInstruction,
        NoQuestions,
        NoQuestionId,
        NoQuestionText,
        NoTrueLabel,
        NoFalseLabel,
        NoChoices,
        /// <summary>
        /// Numerical and text rule errors are separate members, with missing rule between them.
        /// </summary>
        InvalidNumericalValidationRule,
        NoValidationRule,
        NoHelp,
        InvalidTextValidationRule
    }
}
