/*
 * Maps each concrete test type to a factory that builds its view model, so callers get the right
 * TestViewModel for a test without switching on its type. The table is filled once in the static
 * constructor and only read afterwards. Create looks up the test's exact runtime type, so a
 * subclass of a registered test type does not match and, like any type that is not in the table,
 * yields null.
 */
using System;
using System.Collections.Generic;
using LabBench.Runner.ViewModel.Tests.Algometry;
using LabBench.Runner.ViewModel.Tests.Meta.Survey;
using LabBench.Runner.ViewModel.Tests.Psychophysics;
using LabBench.Runner.ViewModel.Tests.Electrophysiology;
using LabBench.Core.Tests.Meta.Survey;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation;
using LabBench.Core.Tests.Psychophysics.ColdPresser;
using LabBench.Core.Tests.ElectroPhysiology.StimulusResponse;
using LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest;
using LabBench.Core.Tests.Algometry.ConditionedPain;
using LabBench.Core.Tests.Algometry.ConditionedPainRating;
using LabBench.Core.Tests.Algometry.StimulusResponse;
using LabBench.Core.Tests.Algometry.TemporalSummation;
using LabBench.Core.Tests.Algometry.StaticTemporalSummation;
using LabBench.Core.Tests.Algometry.StaticTemporalSummationRating;
using LabBench.Core.Tests.Algometry.StimulusRating;
using LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation;

namespace LabBench.Runner.ViewModel
{
    public static class ViewModelCreator
    {
        /// <summary>
        /// Every entry passes the test and its owning session view model straight to the matching
        /// view model's constructor.
        /// </summary>
        public delegate TestViewModel ModelCreator(LabBench.Core.Test test, SessionViewModel model);

        /// <summary>
        /// Keyed by exact Type. Add throws on a duplicate key, so registering the same test type
        /// twice fails the static constructor and leaves the whole class unusable through
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<Type, ModelCreator> testCreators;

        static ViewModelCreator()
        {
            testCreators = new Dictionary<Type, ModelCreator>();
            testCreators.Add(typeof(SurveyTest), (t, m) => { return new SurveyViewModel(t, m); });
            testCreators.Add(typeof(ThresholdEstimationTest), (t, m) => { return new ThresholdEstimationViewModel(t, m); });
            testCreators.Add(typeof(ColdPressorTest), (t, m) => { return new ColdPressorViewModel(t, m); });
            testCreators.Add(typeof(ROITest), (t, m) => { return new RegionOfInterestViewModel(t, m); });
            testCreators.Add(typeof(SRTest), (t, m) => { return new StimulusResponseViewModel(t, m); });
            testCreators.Add(typeof(AlgometryStimulusResponseTest), (t, m) => { return new AlgometryStimulusResponseViewModel(t, m); });
            testCreators.Add(typeof(AlgometryConditionedPainTest), (t, m) => { return new AlgometryConditionedPainViewModel(t, m); });
            testCreators.Add(typeof(AlgometryConditionedPainRatingTest), (t, m) => { return new AlgometryConditionedPainRatingViewModel(t, m); });
            testCreators.Add(typeof(AlgometryTemporalSummationTest), (t, m) => { return new AlgometryTemporalSummationViewModel(t, m); });
            testCreators.Add(typeof(AlgometryStaticTemporalSummationTest), (t, m) => { return new AlgometryStaticTemporalSummationViewModel(t, m); });
            testCreators.Add(typeof(AlgometryStaticTemporalSummationRatingTest), (t, m) => { return new AlgometryStaticTemporalSummationRatingViewModel(t, m); });
            testCreators.Add(typeof(AlgometryStimulusRatingTest), (t, m) => { return new AlgometryStimulusRatingViewModel(t, m); });
            testCreators.Add(typeof(AlgometryArbitraryTemporalSummationTest), (t, m) => { return new AlgometryArbitraryTemporalSummationViewModel(t, m); });
        }

        public static TestViewModel Create(LabBench.Core.Test test, SessionViewModel model)
        {
            TestViewModel tvm = null;
            // The test must not be null, since its type is read first. Callers must handle the
            // null result for test types that are not in the table.
            if (testCreators.ContainsKey(test.GetType()))
            {
                // For example, a ColdPressorTest finds its entry and yields a new
                // ColdPressorViewModel built from test and model. Each call creates a new view
                // model rather than reusing one.
                tvm = testCreators[test.GetType()].Invoke(test,model);
            }

            return tvm;
        }


    }
}
