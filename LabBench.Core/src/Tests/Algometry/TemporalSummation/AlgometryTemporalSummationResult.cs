/*
 * Result of an algometry temporal summation run: besides the trace, it records the stimulation
 * schedule (on and off times, stimulus count, nominal pressure, cuff selection), which Create
 * copies from the test. Responses and ResponseTime cut the trace into periods of TimeOn plus
 * TimeOff and take one VAS value per stimulus. GetData packs the trace, schedule and derived
 * responses into an export structure named by the result ID.
 */
using LabBench.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.TemporalSummation
{
    public class AlgometryTemporalSummationResult : AlgometryResult
    {
   

        [XmlAttribute("nominal-stimulating-pressure")]
        public double NominalStimulatingPressure { get; set; }

        [XmlAttribute("number-of-stimuli")]
        public int NumberOfStimuli { get; set; }

        [XmlAttribute(AttributeName = "t-on")]
        public double TimeOn { get; set; }

        [XmlAttribute(AttributeName = "t-off")]
        public double TimeOff { get; set; }


        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        [XmlAttribute("primary-cuff")]
        public int PrimaryChannel { get; set; }


        [XmlIgnore]
        public double Period { get { return TimeOn + TimeOff; } }


        [XmlIgnore]
        public double[] Responses
        {
            get
            {
                List<double> res = new List<double>();

                // Samples in one stimulus period: TimeOn 1 and TimeOff 1 with DeltaTime 0.05 give
                // Period 2 and 40 samples, so responses are read at indices 39, 79 and so on, the
                // last sample of each period.
                int samplesPerPeriod = (int)Math.Round(Period / DeltaTime);

                for (int i = 0; i < NumberOfStimuli; i++)
                {
                    int index = (i + 1) * samplesPerPeriod - 1;
                    // Stimuli whose period was not fully recorded are skipped, so the array can be
                    // shorter than NumberOfStimuli.
                    if (index < DataPoints.Count)
                    {
                        res.Add(DataPoints[(i+1)*samplesPerPeriod-1].VAS);
                    }
                }


                return res.ToArray();
            }
        }

        [XmlIgnore]
        public double[] ResponseTime
        {
            get
            {
                List<double> res = new List<double>();

                // Uses the same period and index test as Responses, so both arrays have equal
                // length; the times count 0, Period, 2 Period and so on, rather than each sample's
                // own time.
                int samplesPerPeriod = (int) Math.Round(Period/DeltaTime);
                double time = 0;

                for (int i = 0; i < NumberOfStimuli; i++)
                {
                    int index = (i + 1)*samplesPerPeriod - 1;
                    if (index < DataPoints.Count)
                    {
                        res.Add(time);
                        time += Period;
                    }
                }

                
                return res.ToArray();
            }
        }

        public static AlgometryTemporalSummationResult Create(AlgometryTemporalSummationTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");

          AlgometryTemporalSummationResult  res  = new AlgometryTemporalSummationResult();
          res.ID = test.ID;
          res.Conditioned = false;
          res.CompletedValue = false;
          res.FailedValue = false;
          // The sample interval is fixed here rather than taken from the test; Time, Responses and
          // ResponseTime all depend on it.
          res.DeltaTime =   0.05;
          res.MaximalPressure = test.MaximalPressure;
          res.MaximalTime = test.MaximalTime;
          res.TimeOn = test.TimeOn;
          res.TimeOff = test.TimeOff;
          res.NominalStimulatingPressure = test.StimulationPressure;
          res.NumberOfStimuli = test.NumberOfStimuli;
          res.SecondCuff = test.SecondCuff;
          res.PrimaryChannel = test.PrimaryChannel;

            return res;

        }




        public override DataObject GetData()
        {
            List<DataObject> objects = new List<DataObject>();

            // Descriptor entries from the base come first, then the trace vectors and parameters.
            objects.AddRange(GetDestriptor());

            objects.Add(new DataVector("Time", Time));
            objects.Add(new DataVector("StimPressure", StimulationPressure));
            objects.Add(new DataVector("CondPressure", ConditioningPressure));
            objects.Add(new DataNumber("DeltaTime", DeltaTime));
            objects.Add(new DataNumber("MaximalPressure", MaximalPressure));
            objects.Add(new DataNumber("TimeOn", TimeOn));
            objects.Add(new DataNumber("TimeOff", TimeOff));
            objects.Add(new DataNumber("NumberOfStimuli", NumberOfStimuli));
            objects.Add(new DataNumber("NominalStimulatingPressure", NominalStimulatingPressure));            
            objects.Add(new DataVector("VAS", VAS));
            objects.Add(new DataVector("Responses", Responses));
            objects.Add(new DataVector("ResponseTime", ResponseTime));
            objects.Add(new DataBoolean("SecondCuff", SecondCuff));
            objects.Add(new DataNumber("PrimaryChannel", PrimaryChannel));

            return new DataStruct(ID, objects);
        }
    }
}
