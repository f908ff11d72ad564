using System;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Interface
{
    /// <summary>
    /// Helpers for sequences: logical And/Or, look-up of identifiable items by ID and simple
    /// statistics.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the predicate holds for every item; true for an empty sequence.
        /// </summary>
        public static bool And<T>(this IEnumerable<T> items, Func<T, bool> predicate) => items.All(predicate);

        /// <summary>
        /// True when the predicate holds for at least one item; false for an empty sequence.
        /// </summary>
        public static bool Or<T>(this IEnumerable<T> items, Func<T, bool> predicate) => items.Any(predicate);

        /// <summary>
        /// True when no two items share an ID; a missing (null) sequence has no duplicates.
        /// </summary>
        public static bool IsUnique<T>(this IEnumerable<T> items)
            where T : IIdentifiable
        {
            if (items == null)
                return true;

            var ids = new HashSet<string>();
            return items.All(item => ids.Add(item.ID));
        }

        /// <summary>
        /// The first item with the given ID, or null when there is none.
        /// </summary>
        public static T Lookup<T>(this IEnumerable<T> items, string id)
            where T : class, IIdentifiable => items.FirstOrDefault(item => item.ID == id);

        /// <summary>
        /// The index of the first item with the given ID, or -1 when there is none.
        /// </summary>
        public static int GetIndex<T>(this IList<T> items, string id)
            where T : IIdentifiable
        {
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].ID == id)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Runs the action on every item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// The arithmetic mean; NaN for an empty sequence.
        /// </summary>
        public static double Mean(this IEnumerable<double> values)
        {
            var list = values.ToList();
            return list.Count == 0 ? double.NaN : list.Sum() / list.Count;
        }

        /// <summary>
        /// The sample variance (divided by N - 1); NaN for fewer than two values.
        /// </summary>
        public static double Variance(this IEnumerable<double> values)
        {
            var list = values.ToList();

            if (list.Count < 2)
                return double.NaN;

            double mean = list.Sum() / list.Count;
            return list.Sum(x => (x - mean) * (x - mean)) / (list.Count - 1);
        }
    }
}
