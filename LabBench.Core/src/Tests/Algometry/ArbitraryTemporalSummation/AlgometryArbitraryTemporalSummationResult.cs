/*
 * Stores the outcome of a pressure-algometry test that delivers a series of stimuli, each with its
 * own nominal pressure, on time and off time. Create copies these per-stimulus settings from the
 * test into XML-serialisable NumberValue lists, and recording fills the inherited VAS and pressure
 * data. The derived properties turn the timing lists into cumulative sample indices and times, and
 * use them to pick one VAS rating per stimulus. GetData exports the settings, the raw traces and
 * these derived values as one DataStruct named by the test ID.
 */
using LabBench.Core.XmlTools;
using LabBench.Export;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation
{
    public class AlgometryArbitraryTemporalSummationResult : AlgometryResult
    {
        [System.Xml.Serialization.XmlArray("nominal-stimulating-pressure")]
        [System.Xml.Serialization.XmlArrayItem("p")]
        public List<NumberValue> NominalStimulatingPressure { get; set; }

        /// <summary>
        /// The stimulus count comes only from the pressure list, so TimeOn and TimeOff must hold at
        /// least as many entries or the loops below throw when indexing them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int NumberOfStimuli => NominalStimulatingPressure.Count;

        [System.Xml.Serialization.XmlArray("t-on")]
        [System.Xml.Serialization.XmlArrayItem("t")]
        public List<NumberValue> TimeOn { get; set; }

        [System.Xml.Serialization.XmlArray("t-off")]
        [System.Xml.Serialization.XmlArrayItem("t")]
        public List<NumberValue> TimeOff { get; set; }

        [System.Xml.Serialization.XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [System.Xml.Serialization.XmlAttribute("primary-cuff")]
        public int PrimaryChannel { get; set; }

        /// <summary>
        /// Sample index in VAS at which each stimulus's period ends, found by summing each period's
        /// on and off time converted to samples. With DeltaTime 0.05, on 1 and off 2, each period
        /// is round(3 / 0.05) = 60 samples, giving indices 59, 119, 179 and so on.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<int> ResponseSample
        {
            get
            {
                var list = new List<int>();

                int t = 0;
                for (int i = 0; i < NumberOfStimuli; i++)
                {
                    // Each period is rounded on its own before it is added, so rounding
                    // differences add up over many stimuli instead of being applied once to the
                    // total.
                    t += (int)Math.Round((TimeOn[i].Value + TimeOff[i].Value) / DeltaTime);
                    // One is subtracted to turn the end count into the index of the last sample in
                    // the period, and the result is clamped to 0 when a period rounds to no
                    // samples.
                    list.Add((t - 1) < 0 ? 0 : (t - 1));
                }

                return list;
            }
        }

        /// <summary>
        /// Reads the VAS rating at each end-of-period index and gives NaN when the recording
        /// stopped before that sample, so the list always has one entry per stimulus.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<double> Responses => ResponseSample.Select(n => n < VAS.Count ? VAS[n] : double.NaN).ToList();

        /// <summary>
        /// Cumulative end time of each period in the units of TimeOn and TimeOff, without the
        /// rounding used for ResponseSample, e.g. 3, 6, 9 for on 1 and off 2.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<double> ResponseTime
        {
            get
            {
                var list = new List<double>();

                double t = 0;
                for (int i = 0; i < NumberOfStimuli; i++)
                {
                    t += TimeOn[i].Value + TimeOff[i].Value;
                    list.Add(t);
                }

                return list;
            }
        }

        public static AlgometryArbitraryTemporalSummationResult Create(AlgometryArbitraryTemporalSummationTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");

            var result = new AlgometryArbitraryTemporalSummationResult{ ID = test.ID };
            result.Conditioned = false;
            result.CompletedValue = false;
            result.FailedValue = false;

            // DeltaTime is fixed here rather than taken from the test, and ResponseSample divides
            // by it to convert times into sample indices.
            result.DeltaTime = 0.05;
            result.MaximalPressure = test.MaximalPressure;
            result.MaximalTime = test.MaximalTime;

            // Each value is wrapped in its own NumberValue so the lists serialise as separate "t"
            // or "p" elements.
            result.TimeOn = new List<NumberValue>();
            foreach (var t in test.TimeOn)
            {
                result.TimeOn.Add(new NumberValue{ Value = t });
            }
            result.TimeOff = new List<NumberValue>();
            foreach (var t in test.TimeOff)
            {
                result.TimeOff.Add(new NumberValue{ Value = t });
            }
            result.NominalStimulatingPressure = new List<NumberValue>();
            foreach (var t in test.StimulationPressure)
            {
                result.NominalStimulatingPressure.Add(new NumberValue{ Value = t });
            }
            result.SecondCuff = test.SecondCuff;
            result.PrimaryChannel = test.PrimaryChannel;
            return result;
        }

        public override DataObject GetData()
        {
            var list = new List<DataObject>();
            list.AddRange(GetDestriptor());
            list.Add(new DataVector("Time", Time));
            list.Add(new DataVector("StimPressure", StimulationPressure));
            list.Add(new DataVector("CondPressure", ConditioningPressure));
            list.Add(new DataNumber("DeltaTime", DeltaTime));
            list.Add(new DataNumber("MaximalPressure", MaximalPressure));
            list.Add(new DataVector("TimeOn", TimeOn.Select(v => v.Value)));
            list.Add(new DataVector("TimeOff", TimeOff.Select(v => v.Value)));
            list.Add(new DataNumber("NumberOfStimuli", NumberOfStimuli));
            list.Add(new DataVector("NominalStimulatingPressure", NominalStimulatingPressure.Select(v => v.Value)));
            list.Add(new DataVector("VAS", VAS));
            list.Add(new DataVector("Responses", Responses));
            list.Add(new DataVector("ResponseTime", ResponseTime));
            list.Add(new DataBoolean("SecondCuff", SecondCuff));
            list.Add(new DataNumber("PrimaryChannel", PrimaryChannel));

            return new DataStruct(ID, list);
        }
    }
}
