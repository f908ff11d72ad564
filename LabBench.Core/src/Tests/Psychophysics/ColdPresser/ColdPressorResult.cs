/*
 * Holds the outcome of one cold pressor run and exports it. Create seeds a result from the test's
 * settings. It leaves PDT and PTT at NaN, so a threshold that was never recorded can be told apart
 * from one that was. GetData puts the common descriptor entries first, then these fields, into a
 * DataStruct keyed by the test ID.
 */
using LabBench.Export;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ColdPresser
{
    public class ColdPressorResult : Result
    {

        [ XmlAttribute("time-limit")]
        public double TimeLimit { get; set; }

        [XmlAttribute("measurement")]
        public PainThresholdMeasurement Measurement { get; set; }

        [XmlAttribute("PDT")]
        public double PDT { get; set; }

        [XmlAttribute("PTT")]
        public double PTT { get; set; }

        [XmlAttribute("responder")]
        public bool Responder { get; set; }

        /// <summary>
        /// Completed has only a getter here, so the serialized CompletedValue carries the state and
        /// is set when the test is accepted.
        /// </summary>
        [XmlIgnore]
        public override bool Completed { get => CompletedValue; }

        [XmlAttribute("completed")]
        public bool CompletedValue { get; set; }


        [XmlIgnore]
        public override bool Failed { get => FailedValue; }

        [XmlAttribute("failed")]
        public bool FailedValue { get; set; }
        

        public static ColdPressorResult Create(ColdPressorTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");

            ColdPressorResult result = new ColdPressorResult()
            {
                ID = test.ID
            };

            result.CompletedValue = false;
            result.FailedValue = false;
            result.Responder = false;
            result.TimeLimit = test.TimeLimit;           
            // NaN means "not recorded yet"; ColdPressorTest only writes PDT or PTT while the value
            // is still NaN.
            result.PDT = double.NaN;
            result.PTT = double.NaN;
            result.Measurement = test.Measurement;

            return result;
        }

        public override DataObject GetData()
        {
            List<DataObject> data = new List<DataObject>();
            data.AddRange(GetDestriptor());
            data.Add(new DataString("Measurement", Measurement.ToString()));
            data.Add(new DataNumber("PDT", PDT));
            data.Add(new DataNumber("PTT", PTT));
            data.Add(new DataNumber("TimeLimit", TimeLimit));
            data.Add(new DataBoolean("Responder", Responder));

            return new DataStruct(ID, data);
        }
    }

}
