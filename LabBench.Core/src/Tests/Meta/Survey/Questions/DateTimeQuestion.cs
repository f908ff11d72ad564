/*
 * Asks for a date and time. SetAnswer stores it with the current time as the recording time and
 * marks the question completed; GetAnswer reads it back, or falls back to the current time.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class DateTimeQuestion : Question
    {
        [XmlAttribute("format")]
        public string Format { get; set; }

        public void SetAnswer(DateTime time)
        {
            // RecordingTime is local time from DateTime.Now.
            Result.UpdateAnswer(new DateTimeAnswer() { ID = ID, RecordingTime = DateTime.Now, Time = time});
            SetCompleted(true);
            Log.Debug(String.Format("QUESTION [ {0} ] = {1}", ID, time));
        }

        public DateTime GetAnswer()
        {
            if (Result.Exists(ID))
            {
                // Reading through TimeString rather than Time gives the value cut to whole
                // seconds.
                var answer = Result.GetAnswer(ID) as DateTimeAnswer;
                if (answer != null)
                {
                    // Parses with the invariant culture that the string was written with.
                    return DateTime.Parse(answer.TimeString, CultureInfo.InvariantCulture);
                }
            }
            // Fallback used when no answer exists or the stored answer is not a DateTimeAnswer;
            // its value differs on every call.
            return DateTime.Now;
        }

        public override void DoActivate(object result)
        {
        }

        public override void DoValidate(ValidationResultCollection result, SurveyTest test)
        {
        }
    }
}
