/*
 * Displays a temporal-summation algometry test by building an AlgometryDataSet from the result the
 * session stores under this test's ID. That result is fetched again through TryCast in the
 * constructor, DoFocus and each lifecycle handler. Without a matching result, most handlers
 * install a placeholder set, but OnRun and OnStarted keep the previous Data. NumberOfStimuli,
 * TimeOn, TimeOff and Period are always read from the test's configuration, while the data set
 * carries the period and nominal pressure recorded in the result.
 */
using LabBench.Core.Tests.Algometry.TemporalSummation;
using LabBench.Runner.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
    public class AlgometryTemporalSummationViewModel : TestViewModel
    {
        public AlgometryTemporalSummationViewModel(Core.Test test, SessionViewModel model) : base(test, model)
        {
            if (TryCast(out AlgometryTemporalSummationResult result))            
                Data = new AlgometryDataSet(result);            
            else
                Data = new AlgometryDataSet();
        }

        /// <summary>
        /// Display snapshot of one result: the pressure and VAS series, plus the individual
        /// responses and their times, the stimulation period and the nominal stimulating pressure.
        /// </summary>
        public class AlgometryDataSet
        {
            /// <summary>
            /// In this placeholder each series has one zero sample, but Responses and ResponseTime
            /// are null and Period and Stimulus are NaN, so code reading this set must handle both
            /// cases.
            /// </summary>
            public AlgometryDataSet()
            {
                StimulationPressure = new List<double>() { 0 };
                VAS = new List<double>() { 0 };
                Time = new List<double>() { 0 };
                Responses = null;
                ResponseTime = null;
                Period = double.NaN;
                Stimulus = double.NaN;
            }

            public AlgometryDataSet(AlgometryTemporalSummationResult result)
            {
                StimulationPressure = result.StimulationPressure;
                VAS = result.VAS;
                // The time axis is sized from the pressure series alone at 0.05 per sample; for
                // example, 4 samples give 0, 0.05, 0.1 and 0.15.
                Time = CreateTime(result.StimulationPressure.Count);
                Responses = result.Responses;
                ResponseTime = result.ResponseTime;
                Period = result.Period;
                Stimulus = result.NominalStimulatingPressure;
            }

            /// <summary>
            /// Returns an empty list for a count of 0, and wraps the result read-only so that
            /// writes through IList throw.
            /// </summary>
            private IList<double> CreateTime(int count)
            {
                var times = new List<double>();
                var time = 0.0;
                for (var i = 0; i < count; i++)
                {
                    times.Add(time);
                    time += 0.05;
                }
                return times.AsReadOnly();
            }

            public IList<double> StimulationPressure { get; }
            public IList<double> VAS { get; }
            public IList<double> Time { get; }
            public IList<double> Responses { get; }
            public IList<double> ResponseTime { get; }
            public double Period { get; }
            public double Stimulus { get; }
        }

        private AlgometryDataSet _data;
        public AlgometryDataSet Data { get => _data; private set => SetProperty(ref _data, value); }

        /// <summary>
        /// Succeeds only if the session's entry for the current test's ID is a temporal-summation
        /// result; a missing entry or another result type gives false.
        /// </summary>
        private bool TryCast(out AlgometryTemporalSummationResult result)
        {
            var test = Current;
            result = test.Session[test.ID] as AlgometryTemporalSummationResult;
            return result != null;
        }

        private AlgometryTemporalSummationTest Current => Convert<AlgometryTemporalSummationTest>();

        public int PrimaryChannel => Current.PrimaryChannel;

        public bool SecondCuff => Current.SecondCuff;

        /// <summary>
        /// A recorded result's limit takes priority over the configured one; MaximalTime follows
        /// the same rule.
        /// </summary>
        public double MaximalPressure => TryCast(out AlgometryTemporalSummationResult result) ? result.MaximalPressure : Current.MaximalPressure;

        public double MaximalTime => TryCast(out AlgometryTemporalSummationResult result) ? result.MaximalTime : Current.MaximalTime;

        public int NumberOfStimuli => Current.NumberOfStimuli;

        public double TimeOn => Current.TimeOn;

        public double TimeOff => Current.TimeOff;

        /// <summary>
        /// Read from the test's configuration, not from Data.Period, which comes from the recorded
        /// result.
        /// </summary>
        public double Period => Current.Period;

        public string StimulatingCuffs => SecondCuff ? "1 + 2" : $"{PrimaryChannel}";

        protected override void DoFocus()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))            
                Data = new AlgometryDataSet(result);            
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnAborted()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))            
                Data = new AlgometryDataSet(result);            
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnAccepted()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))            
                Data = new AlgometryDataSet(result);            
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnPaused()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))
                Data = new AlgometryDataSet(result);
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnPending()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))
                Data = new AlgometryDataSet(result);
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnRestarted()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))
                Data = new AlgometryDataSet(result);
            else
                Data = new AlgometryDataSet();
        }

        /// <summary>
        /// With no else branch, the data set shown before the run stays in place until a result
        /// exists; OnStarted behaves the same way.
        /// </summary>
        protected override void OnRun()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))
                Data = new AlgometryDataSet(result);
        }

        protected override void OnStarted()
        {
            if (TryCast(out AlgometryTemporalSummationResult result))
                Data = new AlgometryDataSet(result);
        }
    }
}
