using LabBench.Core.Data;
using LabBench.Export;
using DataVector = LabBench.Export.DataVector;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StimulusResponse
{
    /// <summary>
    /// Holds the stimulus-response results. PTT, PTL and PDT are worked out from DataPoints each
    /// time they are read, so they are not written to the XML.
    /// </summary>
    public class AlgometryStimulusResponseResult : AlgometryResult
    {
        [XmlIgnore]
        public double PTT
        {
            get
            {
                // PTT is the stimulating pressure of the last data point. It is NaN when no points
                // have been recorded.
                if (DataPoints.Count > 0)
                    return DataPoints[DataPoints.Count - 1].Stimulating;
                return double.NaN;
            }
        }

        [XmlIgnore]
        public double PTL
        {
            get
            {
                // PTL is the VAS rating at the last data point. It is NaN when no points have been
                // recorded.
                if (DataPoints.Count > 0)
                    return DataPoints[DataPoints.Count - 1].VAS;
                return double.NaN;
            }
        }

        [XmlIgnore]
        public double PDT
        {
            get
            {
                int index;
                // PDT is the stimulating pressure at the index found for
                // VASPainDetectionThreshold. It is NaN when no index is found.
                if (FindIndexDownwards(VASPainDetectionThreshold, out index))
                    return DataPoints[index].Stimulating;
                return double.NaN;
            }
        }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public int PrimaryChannel { get; set; }

        [XmlAttribute("vas-pdt")]
        public double VASPainDetectionThreshold { get; set; }

        public static AlgometryStimulusResponseResult Create(AlgometryStimulusResponseTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");
            // A new result starts not conditioned, not completed and not failed, with one sample per
            // 0.05 s algometer update. The cuff and threshold settings are copied from the test.
            return new AlgometryStimulusResponseResult()
            {
                ID = test.ID,
                Conditioned = false,
                CompletedValue = false,
                FailedValue = false,
                DeltaTime = 0.05,
                VASPainDetectionThreshold = test.VasPDT,
                MaximalPressure = test.MaximalPressure,
                MaximalTime = test.MaximalTime,
                SecondCuff = test.SecondCuff,
                PrimaryChannel = test.PrimaryChannel,                
            };
        }

        public override DataObject GetData()
        {
            List<DataObject> result = new List<DataObject>();
            result.AddRange(GetDestriptor());
            result.Add(new DataVector("Time", Time));
            result.Add(new DataVector("StimPressure", StimulationPressure));
            result.Add(new DataVector("CondPressure", ConditioningPressure));
            result.Add(new DataNumber("DeltaTime", DeltaTime));
            result.Add(new DataNumber("MaximalPressure", MaximalPressure));
            result.Add(new DataVector("VAS", VAS));
            result.Add(new DataNumber("VAS_PDT", VASPainDetectionThreshold));
            result.Add(new DataBoolean("SecondCuff", SecondCuff));
            result.Add(new DataNumber("PrimaryChannel", PrimaryChannel));
            if (!double.IsNaN(PDT))
                result.Add(new DataNumber("PDT", PDT));
            if (!double.IsNaN(PTL))
                result.Add(new DataNumber("PTL", PTL));
            if (!double.IsNaN(PTT))
                result.Add(new DataNumber("PTT", PTT));
            return new DataStruct(ID, result);
        }
    }
}
