/*
 * Persists one session's log as a text file with one line per entry, named from the experiment ID
 * and the session ID. Add turns an entry into a time|level|message line and appends it to the
 * file. GetEntries reads all lines back and parses each into a LogEntry, skipping lines that fail.
 * Remove deletes the file. File access and the Record property share one per-instance lock, so
 * calls on the same instance do not interleave their reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LabBench.Storage.FileSystem
{
    public class LogStorage : ILogStorage
    {
        private readonly string path;

        public static string GetFilename(string path, string group, string id)
        {
            return string.IsNullOrEmpty(path) ? $"{group}@{id}.log" : System.IO.Path.Combine(path, group+"@"+id+ ".log");
        }

        public IList<LogEntry> GetEntries()
        {
            var output = new List<LogEntry>();
            var split = new[] { '|' };
            var log = ReadLog();
            if (log != null)
            {
                foreach (var entry in log)
                {
                    var splits = entry.Split(split);
                    // An upper bound of 2 means exactly three fields, so lines with more or fewer
                    // pipes are reported and skipped.
                    if (splits.GetUpperBound(0) == 2)
                    {
                        try
                        {
                            // Times are written in UTC with the invariant culture, and they are
                            // read back with the same culture as UTC, then given in local time.
                            var time = DateTime.Parse(splits[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                            // The level name must match a LogLevel member as CreateEntry writes
                            // it; an unknown name throws and is caught by the handler below.
                            var lev = (LabBench.Interface.LogLevel) Enum.Parse(typeof(LabBench.Interface.LogLevel), splits[1]);
                            var msg = splits[2].Base64Decode();

                            output.Add(new LogEntry(time, lev, msg));
                        }
                        catch (Exception e)
                        {
                            LabBench.Interface.Log.Debug("Exception while parsing log entry: {0} => {1}", entry, e.Message);
                        }
                    }
                    else
                    {
                        LabBench.Interface.Log.Debug("Log entry: {0}, did not parse correctly", entry);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Returns null when the file is absent or reading throws, because the empty catch discards
        /// the exception; GetEntries then returns an empty list.
        /// </summary>
        private string[] ReadLog()
        {
            string[] lines = null;

            var filename = GetFilename(path, Record.Experiment.ID, Record.ID);
            try
            {
                lock (lockObject)
                {
                    if (File.Exists(filename))
                    {
                        lines = File.ReadAllLines(filename);
                    }
                }
            }
            catch
            {
            }

            return lines;
        }

        public void Remove()
        {
            var filename = GetFilename(path, Record.Experiment.ID, Record.ID);
            lock (lockObject)
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
        }

        public void Add(LogEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // An entry is silently dropped when Record has been set to null through the internal
            // setter.
            if (Record != null)
            {
                lock (lockObject)
                {
                    File.AppendAllText(GetFilename(path, Record.Experiment.ID, Record.ID), CreateEntry(entry));
                }
            }
        }

        private readonly object lockObject = new object();
        public ISessionRecord Record
        {
            get
            {
                lock (lockObject)
                {
                    return record;
                }
            }
            internal set
            {
                lock (lockObject)
                {
                    record = value;
                }
            }
        }

        private ISessionRecord record;

        public LogStorage(string path, ISessionRecord record)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
            Record = record ?? throw new ArgumentNullException(nameof(record));
        }

        /// <summary>
        /// Converts the time to UTC and writes it in the round-trip "o" format. The message is
        /// Base64-encoded, so pipes or line breaks inside it cannot split the line that GetEntries
        /// parses.
        /// </summary>
        private static string CreateEntry(LogEntry entry)
        {
            var time = entry.Time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);

            return string.Format("{0}|{1}|{2}", time, entry.Level, entry.Message.Base64Encode()) + Environment.NewLine;
        }
    }
}
