/*
 * Holds the trace of a pressure algometry test as points of stimulating pressure, conditioning
 * pressure and VAS rating, appended in sampling order through Add, together with serialized test
 * parameters and outcome flags. The time axis is not stored: point i is placed at i times
 * DeltaTime. The two bracket searches look for adjacent points whose VAS rises through a score,
 * and the pressure lookup interpolates between the points they return. Column lists for export are
 * projected from the points on every read.
 */
using LabBench.Core.Data;
using LabBench.Export;
using LabBench.Interface.Algometry;
using LabBench.Storage;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry
{
    public abstract class AlgometryResult: Result
    {
        public class DataPoint
        {
            public DataPoint()
            { }

            public DataPoint(double stimulating, double conditioning, double vas)
            {
                Stimulating = stimulating;
                Conditioning = conditioning;
                VAS = vas;
            }



            [XmlAttribute("s")]
            public double Stimulating { get; set; }

            [XmlAttribute("c")]
            public double Conditioning { get; set; }

            [XmlAttribute("vas")]
            public double VAS { get; set; }
        }


        /// <summary>
        /// Getter-only; XmlSerializer fills the existing list when reading, so the instance is
        /// never replaced.
        /// </summary>
        [XmlArray("data")]
        [XmlArrayItem("p")]
        public List<DataPoint> DataPoints { get; } = new List<DataPoint>();

        [XmlAttribute("responder")]
        public bool Responder { get; set; }

        [XmlAttribute("delta-time")]
        public double DeltaTime { get; set; }

        [XmlAttribute("maximal-pressure")]
        public double MaximalPressure { get; set; }

        [XmlAttribute("maximal-time")]
        public double MaximalTime { get; set; }

        [XmlAttribute("conditioned")]
        public bool Conditioned { get; set; }

        [XmlIgnore]
        public int Length { get { return DataPoints.Count; } }

        public void Add(double s, double c, double vas)
        {
            DataPoints.Add(new DataPoint(s, c, vas));
        }

        /// <summary>
        /// Completed and Failed are read-only overrides, so serialization writes and restores these
        /// settable flags behind them.
        /// </summary>
        [XmlAttribute("completed")]
        public bool CompletedValue { get; set; }

        [XmlIgnore]
        public override bool Completed
        {
            get { return CompletedValue; }
        }

        [XmlAttribute("failed")]
        public bool FailedValue { get; set; }

        [XmlIgnore]
        public override bool Failed
        {
            get { return FailedValue; }
        }


        /// <summary>
        /// Both searches test the same rising-pair condition, so this is true when any adjacent
        /// pair has VAS at or below score and then at or above it; fewer than two points give
        /// false.
        /// </summary>
        public bool IsScoreAvailable(double score)
        {
            int index;
            return FindIndexDownwards(score, out index) && FindIndexUpwards(score, out index);
        }




        /// <summary>
        /// This interpolates the stimulating pressure linearly between the lower point of the first
        /// bracketing pair and the upper point of the last one. For example, VAS 3 at 20 and VAS 5
        /// at 30 give 25 for score 4. Two points rated at the score itself give the pressure of
        /// the upper one. It returns -1 when the score is not bracketed.
        /// </summary>
        public double GetPressureFromPerception(double score)
        {
            double pressure = -1;


            int index1, index2;
            if (FindIndexDownwards(score, out index1) && FindIndexUpwards(score, out index2))
            {
                double x1 = DataPoints[index1].VAS;
                double y1 = DataPoints[index1].Stimulating;

                double x2 = DataPoints[index2].VAS;
                double y2 = DataPoints[index2].Stimulating;

                // Equal ratings would divide by zero, so the slope is set to 0 and the result is
                // y1.
                double a = x1 != x2 ? (y1 - y2) / (x1 - x2) : 0;
                double b = y1 - a * x1;


                pressure = a * score + b;


            }


            return pressure;


        }

        /// <summary>
        /// Walks pairs from the end and returns the upper index of the last pair whose VAS rises
        /// through score: VAS 1, 3, 5 with score 4 gives 2. Fewer than two points leave -1 and
        /// return false.
        /// </summary>
        protected bool FindIndexDownwards(double score, out int index)
        {
            bool found = false;
            index = -1;
            for (int i = DataPoints.Count - 2; i >= 0; i--)
            {
                if (DataPoints[i].VAS <= score && DataPoints[i + 1].VAS >= score)
                {
                    index = i + 1;
                    found = true;
                    break;
                }
            }
            return found;

        }




        /// <summary>
        /// Walks pairs from the start and returns the lower index of the first matching pair: VAS
        /// 1, 3, 5 with score 4 gives 1. Pairs with falling VAS never match.
        /// </summary>
        protected bool FindIndexUpwards(double score, out int index)
        {
            bool found = false;
            index = -1;
            for (int i = 1; i < DataPoints.Count; i++)
            {
                if (DataPoints[i - 1].VAS <= score && DataPoints[i].VAS >= score)
                {
                    index = i - 1;
                    found = true;
                    break;
                }
            }
            return found;
        }


        [XmlIgnore]
        public List<double> StimulationPressure
        {
            get { return DataPoints.Select(p => p.Stimulating).ToList(); }
        }

        [XmlIgnore]
        public List<double> ConditioningPressure
        {
            get { return DataPoints.Select(p => p.Conditioning).ToList(); }
        }

        [XmlIgnore]
        public List<double> VAS
        {
            get { return DataPoints.Select(p => p.VAS).ToList(); }
        }

        /// <summary>
        /// Time vector based on the delta time.
        /// </summary>
        [XmlIgnore]
        public List<double> Time
        {
            // One entry per point, starting at 0: DeltaTime 0.05 with three points gives 0, 0.05
            // and 0.10.
            get
            {
                double time = 0;

                List<double> res = new List<double>();
                for (int i = 0; i < StimulationPressure.Count; i++)
                {
                    res.Add(time);
                    time += DeltaTime;
                }

                return res;
            }
        }



  
    }
}
