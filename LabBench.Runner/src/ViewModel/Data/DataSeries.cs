/*
 * Holds a named, ordered list of points that callers grow, replace or trim from the end. The list
 * is exposed only as a read-only view, and each instance is tagged with a fresh GUID string as its
 * ID.
 */
using System;
using System.Collections.Generic;
using LabBench.Core.Data;

namespace LabBench.Runner.ViewModel.Data
{
    public class DataSeries
    {
        public string ID { get; } = Guid.NewGuid().ToString();

        private readonly List<Point> _data = new List<Point>();

        public DataSeries(string name) => Name = name;

        public string Name { get; }
        public bool Focus { get; set; }
        public IReadOnlyList<Point> Data => _data.AsReadOnly();

        public void Add(Point point) => _data.Add(point);
        public void Add(IEnumerable<Point> points) => _data.AddRange(points);
        public void Clear() => _data.Clear();
        public void Replace(IEnumerable<Point> points)
        {
            _data.Clear();
            _data.AddRange(points);
        }
        public void Replace(Point point)
        {
            _data.Clear();
            _data.Add(point);
        }
        /// <summary>
        /// Drops only the last point; on an empty series the index is -1 and RemoveAt throws.
        /// </summary>
        public void Remove() => _data.RemoveAt(_data.Count - 1);
    }
}
