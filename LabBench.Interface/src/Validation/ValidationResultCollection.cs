using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Interface.Validation
{
    /// <summary>
    /// Collects the results of a validation. Validators Enter a context (e.g. "Protocol"), may Push
    /// the ID of the element they check into it, and Leave it again, which also drops the ID. Each
    /// result's message is preceded by the contexts it was recorded in, e.g.
    /// "Experiment / Protocol [ p1 ] / Test Element [ t1 ]: Is is not specified".
    /// </summary>
    public class ValidationResultCollection : IEnumerable<ValidationResult>
    {
        private readonly List<ValidationResult> results = new List<ValidationResult>();
        private readonly Stack<string> contexts = new Stack<string>();

        public void Enter(string context) => contexts.Push(context);

        public void Push(string id) => contexts.Push($"{contexts.Pop()} [ {id} ]");

        public void Leave() => contexts.Pop();

        public void Error<T>(Enum group, T code, string message) where T : struct, Enum =>
            Add(ResultSeverity.Error, group, code, message);

        public void Warning<T>(Enum group, T code, string message) where T : struct, Enum =>
            Add(ResultSeverity.Warning, group, code, message);

        public void Information<T>(Enum group, T code, string message) where T : struct, Enum =>
            Add(ResultSeverity.Information, group, code, message);

        /// <summary>
        /// True when nothing was recorded, not even information.
        /// </summary>
        public bool Empty => results.Count == 0;

        /// <summary>
        /// True when no Error or Fatal result was recorded; warnings and information pass.
        /// </summary>
        public bool Passed => !results.Any(r => r.Severity >= ResultSeverity.Error);

        public IEnumerator<ValidationResult> GetEnumerator() => results.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Add(ResultSeverity severity, Enum group, Enum code, string message)
        {
            var context = string.Join(" / ", contexts.Reverse());
            var text = context.Length == 0 ? message : $"{context}: {message}";
            results.Add(new ValidationResult(severity, Convert.ToInt32(group) * 1000 + Convert.ToInt32(code), text));
        }
    }
}
