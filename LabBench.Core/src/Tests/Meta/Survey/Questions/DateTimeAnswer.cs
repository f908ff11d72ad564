/*
 * Stores a date/time answer together with the moment it was recorded, and derives the elapsed time
 * between them. Both times are serialized as text in a fixed invariant format, so reading them
 * back does not depend on the machine's culture. Value returns a TimeData snapshot of the time and
 * the elapsed hours and days, while ToString prints both times and both elapsed figures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using LabBench.Export;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class DateTimeAnswer : Answer
    {
        [XmlAttribute("time")]
        public string TimeString
        {
            // The format drops fractions of a second, so a round trip through XML cuts the time to
            // whole seconds.
            get { return Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
            // DateTime.Parse throws a FormatException on text it cannot read, so a malformed
            // attribute makes deserialization fail.
            set { Time = DateTime.Parse(value, CultureInfo.InvariantCulture); }
        }

		[XmlAttribute("recording-time")]
        public string RecordingTimeString
        {
            get { return RecordingTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
            set { RecordingTime = DateTime.Parse(value, CultureInfo.InvariantCulture); }
        }

        [XmlIgnore]
        public DateTime Time { get; set; }

        [XmlIgnore]
        public DateTime RecordingTime { get; set; }

        public double ElapsedDays
        {
            get
            {
                // Positive when the answered time lies before the recording; a Time 2 days and 6
                // hours earlier gives 2.25.
                return (RecordingTime - Time).TotalDays;
            }
        }

        public double ElapsedHours
        {
            get
            {
                return (RecordingTime - Time).TotalHours;
            }
        }

        /// <summary>
        /// Immutable snapshot whose values are fixed when Value is read and do not follow later
        /// changes to the answer.
        /// </summary>
        public class TimeData
        {
            public TimeData(DateTime time, double hours, double days)
            { 
                ElapsedHours = hours;
                ElapsedDays = days;
                Time = time;
            }

            public DateTime Time { get; }
            public double ElapsedHours { get; }
            public double ElapsedDays { get; }
        }

        public override object Value
        {
            get
            {
                return new TimeData(Time,ElapsedHours,ElapsedDays);
            }
        }

        /// <summary>
        /// Exports the two times as text, not the elapsed values, under a struct named by the ID.
        /// </summary>
        public override DataObject GetData()
        {
            return new DataStruct(ID,new List<DataObject>()
            {
                new DataString("time", TimeString),
                new DataString("recording-time", RecordingTimeString)
            });
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("Time                 : " + TimeString);
            builder.AppendLine("Recording time       : " + RecordingTimeString);
            builder.AppendLine(String.Format("Elapsed time (days)  : {0}", ElapsedDays));
            builder.AppendLine(String.Format("Elapsed time (hours) : {0}", ElapsedHours));
            return builder.ToString();
        }
    }
}
