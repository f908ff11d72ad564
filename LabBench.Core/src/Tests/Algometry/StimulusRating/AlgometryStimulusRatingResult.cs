/*
 * Holds the result of one algometry stimulus-rating run: the settings copied from the test, the
 * recorded pressure samples, the PDT and PTT thresholds and the outcome flags, all stored as XML
 * attributes. The pressure samples live in a nested PressureArray and are written to XML as one
 * Base64 string, so PressureValue, Pressure and Add all work on the same list. Time is rebuilt
 * from the sample count and DeltaTime on every read. GetData turns the result into a DataStruct
 * named by the result ID for export.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LabBench.Core.Data;
using LabBench.Export;
using DataVector = LabBench.Export.DataVector;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StimulusRating
{
    public class AlgometryStimulusRatingResult : Result
    {
        [XmlAttribute("measurement")]
        public PainThresholdMeasurement Measurement { get; set; }

        [XmlAttribute("PTT")]
        public double PTT { get; set; }

        [XmlAttribute("PDT")]
        public double PDT { get; set; }

        [XmlAttribute("delta-time")]
        public double DeltaTime { get; set; }

        [XmlAttribute("maximal-pressure")]
        public double MaximalPressure { get; set; }

        [XmlAttribute("maximal-time")]
        public double MaximalTime { get; set; }

        /// <summary>
        /// The field is readonly and only its contents change, so deserializing through
        /// PressureValue refills the same list that Pressure exposes.
        /// </summary>
        readonly PressureArray _pressureValue = new PressureArray();

        [XmlAttribute("pressure")]
        public string PressureValue 
        {
            get { return _pressureValue.Raw; }
            // Assigning the string replaces all earlier samples rather than appending to them.
            set { _pressureValue.Raw = value; }
        }

        [XmlIgnore]
        public IList<double> Pressure
        {
            // Callers get a read-only view of the live list, so later Add calls show through it,
            // but callers cannot change the samples through it.
            get { return _pressureValue.Values; }
        }

        [XmlIgnore]
        public override bool Completed
        {
            // Completed and Failed are read-only overrides, so each is backed by a settable
            // attribute that XML serialization can write and restore.
            get { return CompletedValue; }
        }

        [XmlAttribute("responder")]
        public bool Responder { get; set; }

        [XmlAttribute("completed")]
        public bool CompletedValue { get; set; }

        [XmlIgnore]
        public override bool Failed
        {
            get { return FailedValue; }
        }

        [XmlAttribute("failed")]
        public bool FailedValue { get; set; }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public int PrimaryChannel { get; set; }

        [XmlIgnore]
        public List<double> Time
        {
            get
            {
                // Each sample gets a time equal to the running sum of DeltaTime, starting at zero:
                // three samples at 0.05 give 0, 0.05 and 0.1. No samples give an empty list.
                var sum = 0.0;
                var result = new List<Double>();
                for (var i = 0; i < Pressure.Count; i++)
                {
                    result.Add(sum);
                    sum += DeltaTime;
                }
                return result;
            }
        }

        public void Add(double pressure)
        {
            _pressureValue.Add(pressure);
        }

        public class PressureArray
        {
            readonly List<double> values = new List<double>();

            [XmlAttribute("v")]
            public String Raw 
            { 
                // The samples are turned into bytes and Base64-encoded so the whole array fits in
                // one attribute. The setter reverses this.
                get { return Convert.ToBase64String(values.GetBytes(), Base64FormattingOptions.None); }
                set 
                { 
                    values.Clear(); 
                    values.AddRange(Convert.FromBase64String(value).GetDoubles());
                }
            }

            [XmlIgnore]
            public IList<double> Values
            {
                get 
                {
                    return values.AsReadOnly();
                }
            }

            public void Add(double value)
            {
                values.Add(value);
            }
        }

        public static AlgometryStimulusRatingResult Create(AlgometryStimulusRatingTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");
            // PDT and PTT start as NaN to mean not yet measured. DeltaTime is fixed at 0.05 here
            // rather than taken from the test.
            return new AlgometryStimulusRatingResult()
            {
                ID = test.ID,
                Measurement = test.Measurement,                
                CompletedValue = false,
                FailedValue = false,
                DeltaTime = 0.05,                
                PDT = double.NaN,
                PTT = double.NaN,                
                MaximalPressure = test.MaximalPressure,
                MaximalTime = test.MaximalTime,                
                Responder = false,
                SecondCuff = test.SecondCuff,
                PrimaryChannel = test.PrimaryChannel,
            };
        }

        public override DataObject GetData()
        {
            var result = new List<DataObject>();
            result.AddRange(GetDestriptor());
            result.Add(new DataString("measurement", Measurement.ToString()));
            result.Add(new DataVector("Time", Time));
            result.Add(new DataVector("StimPressure", Pressure));
            result.Add(new DataNumber("DeltaTime", DeltaTime));
            result.Add(new DataNumber("MaximalPressure", MaximalPressure));
            result.Add(new DataBoolean("SecondCuff", SecondCuff));
            result.Add(new DataNumber("PrimaryChannel", PrimaryChannel));            
            // A threshold that is still NaN is left out of the export instead of being written as
            // NaN.
            if (!double.IsNaN(PDT))
                result.Add(new DataNumber("PDT", PDT));
            if (!double.IsNaN(PTT))
                result.Add(new DataNumber("PTT", PTT));
            result.Add(new DataBoolean("Responder", Responder));
            return new DataStruct(ID, result);
        }
    }
}
