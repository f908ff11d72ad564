/*
 * Builds the result record of a constant-pressure test. Create copies the test's settings into a
 * new result, and GetData turns the recorded vectors and settings into one export structure named
 * by the result ID.
 */
using LabBench.Export;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.StaticTemporalSummation
{
    /// <summary>
    /// This is the static temporal summation result: the pressure and VAS of one constant-pressure
    /// stimulus, with no thresholds.
    /// </summary>
    public class AlgometryStaticTemporalSummationResult : AlgometryResult
    {
        [XmlAttribute("nominal-stimulating-pressure")]
        public double NominalStimulatingPressure { get; set; }

        [XmlAttribute("stimulus-duration")]
        public double StimulusDuration { get; set; }

        [XmlAttribute("second-cuff")]
        public bool SecondCuff { get; set; }

        /// <summary>
        /// Holds the value the test's primary-cuff script returns at the moment Create reads it.
        /// </summary>
        [XmlAttribute("primary-cuff")]
        public int PrimaryChannel { get; set; }

        /// <summary>
        /// NominalStimulatingPressure takes the test's StimulationPressure as it stands when Create
        /// runs, and the test sets that value in DoStart. StimulusDuration and PrimaryChannel rerun
        /// their scripts here.
        /// </summary>
        public static AlgometryStaticTemporalSummationResult Create(AlgometryStaticTemporalSummationTest test)
        {
            if (test == null)
                throw new ArgumentNullException("test");

            // A new result starts as not completed, not failed and not conditioned.
            return new AlgometryStaticTemporalSummationResult()
            {
                ID = test.ID,
                Conditioned = false,
                CompletedValue = false,
                FailedValue = false,
                // One sample per 0.05 s algometer update.
                DeltaTime = 0.05,
                MaximalPressure = test.MaximalPressure,
                MaximalTime = test.MaximalTime,
                NominalStimulatingPressure = test.StimulationPressure,
                StimulusDuration = test.StimulusDuration,
                SecondCuff = test.SecondCuff,
                PrimaryChannel = test.PrimaryChannel
            };
        }

        /// <summary>
        /// The descriptor entries come first, followed by the vectors and numbers under fixed
        /// names. Consumers read the entries by these names, so renaming one changes the export.
        /// </summary>
        public override DataObject GetData()
        {
            List<DataObject> objects = new List<DataObject>();
            objects.AddRange(GetDestriptor());
            objects.Add(new DataVector("Time", Time));
            objects.Add(new DataVector("StimPressure", StimulationPressure));
            objects.Add(new DataVector("CondPressure", ConditioningPressure));
            objects.Add(new DataNumber("DeltaTime", DeltaTime));
            objects.Add(new DataNumber("MaximalPressure", MaximalPressure));
            objects.Add(new DataNumber("StimulusDuration", StimulusDuration));
            objects.Add(new DataNumber("NominalStimulatingPressure", NominalStimulatingPressure));
            objects.Add(new DataVector("VAS", VAS));
            objects.Add(new DataBoolean("SecondCuff", SecondCuff));
            objects.Add(new DataNumber("PrimaryChannel", PrimaryChannel));
            return new DataStruct(ID, objects);
        }
    }
}
