using System;
using System.IO;

namespace LabBench.Export
{
    /// <summary>
    /// Writes the data tree of an experiment to a file in the current directory.
    /// </summary>
    public abstract class DataExporter
    {
        /// <summary>
        /// The file name extension, with its dot.
        /// </summary>
        protected abstract string Extension { get; }

        /// <summary>
        /// Writes the data to "name" + Extension in the current directory (e.g. EXP01.json),
        /// replacing a file of that name.
        /// </summary>
        public void Export(string name, DataStruct data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data), "No data to export");

            using (var stream = File.Create(name + Extension))
                Write(stream, data);
        }

        protected abstract void Write(Stream stream, DataStruct data);
    }
}
