/*
 * Keys data series by string, and the first series added under a key stays there because later
 * adds with that key are ignored. Looking up a missing key gives null instead of throwing. Count
 * totals the points across all series rather than counting the series.
 */
using System.Linq;
using System.Collections.Generic;

namespace LabBench.Runner.ViewModel.Data
{
    public class DataSeriesCollection
    {
        public Dictionary<string, DataSeries> Collection { get; }

        public DataSeriesCollection() => Collection = new Dictionary<string, DataSeries>();

        /// <summary>
        /// Yields the series in the dictionary's enumeration order, which Dictionary does not
        /// promise to keep stable.
        /// </summary>
        public IEnumerable<DataSeries> ToEnumerable()
            => from pair in Collection
               select pair.Value;

        public List<DataSeries> ToList() => ToEnumerable().ToList();

        public void Add(string key, DataSeries series)
        {
            if (!Collection.ContainsKey(key))
                Collection.Add(key, series);
        }

        public DataSeries this[string key]
        {
            get
            {
                DataSeries series = null;
                if (Collection.ContainsKey(key))
                    series = Collection[key];
                return series;
            }
        }

        /// <summary>
        /// For example, two series holding 3 and 5 points give 8.
        /// </summary>
        public int Count
        {
            get       
            {
                var count = 0;
                foreach (var pair in Collection)
                    count += pair.Value.Data.Count;
                return count;
            }
        }
    }
}
