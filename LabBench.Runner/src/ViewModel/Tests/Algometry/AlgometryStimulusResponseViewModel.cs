/*
 * Displays a stimulus-response algometry test by turning the result stored in the session under
 * this test's ID into an AlgometryDataSet. The constructor, DoFocus and every lifecycle handler
 * look the result up again with TryCast and assign a new set through the base class's SetProperty.
 * When no result of the right type exists, most of them fall back to a placeholder set, while
 * OnRun and OnStarted leave Data as it was. Pressure and time limits come from the result once one
 * exists, and from the test's configuration before that.
 */
using LabBench.Core.Tests.Algometry.StimulusResponse;
using LabBench.Runner.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
    public class AlgometryStimulusResponseViewModel : TestViewModel
    {
        public AlgometryStimulusResponseViewModel(Core.Test test, SessionViewModel model) : base(test, model)
        {
            if (TryCast(out AlgometryStimulusResponseResult result))            
                Data = new AlgometryDataSet(result, test.State);            
            else
                Data = new AlgometryDataSet();
        }
        /// <summary>
        /// Snapshot of one result for display: the pressure and VAS series are taken from the
        /// result as they are, a time axis is built to match, and the four threshold statistics use
        /// -1 to mean no value.
        /// </summary>
        public class AlgometryDataSet
        {
            /// <summary>
            /// Placeholder with a single zero sample in each series and every statistic at -1, used
            /// when the session holds no result for this test.
            /// </summary>
            public AlgometryDataSet()
            {
                StimulationPressure = new List<double>() { 0 };
                VAS = new List<double>() { 0 };
                Time = new List<double>() { 0 };
                ResetStatistics();
            }

            public AlgometryDataSet(AlgometryStimulusResponseResult result, Core.TestState state)
            {
                StimulationPressure = result.StimulationPressure;
                VAS = result.VAS;
                // Builds one time entry per pressure sample, so a result with 200 pressure samples
                // gets times from 0 up to 9.95.
                Time = CreateTime(result.StimulationPressure.Count);
                UpdateStatistics(result, state);                
            }

            private void ResetStatistics()
            {
                VASPDT = -1;
                PDT = -1;
                PTT = -1;
                PTL = -1;
            }

            private void UpdateStatistics(AlgometryStimulusResponseResult result, Core.TestState state)
            {
                VASPDT = result.VASPainDetectionThreshold;
                if (result.VAS.Count > 0)
                {
                    // PDT is kept only if VAS rose strictly above the detection threshold, so with
                    // a threshold of 1, a VAS peak of 1 or 0.8 gives -1. Max() relies on the
                    // non-empty check above, since it throws on an empty list.
                    PDT = result.VAS.Max() > result.VASPainDetectionThreshold ? result.PDT : -1;
                    // An aborted run's data is discarded by the session, so a result shown here
                    // always holds its tolerance values.
                    PTT = result.PTT;
                    PTL = result.PTL;
                }
                else
                {
                    PDT = -1;
                    PTT = -1;
                    PTL = -1;
                }
            }

            /// <summary>
            /// Adds 0.05 per step starting from zero, so a count of 3 gives 0, 0.05 and 0.1 (up to
            /// floating-point rounding), and a count of 0 gives an empty list. Because of the
            /// read-only wrapper, writes through IList throw.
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

            public double VASPDT { get; private set; }
            public double PTT { get; private set; }
            public double PTL { get; private set; }
            public double PDT { get; private set; }
            public IList<double> StimulationPressure { get; }
            public IList<double> VAS { get; } 
            public IList<double> Time { get; }
        }

        private AlgometryDataSet _data;
        public AlgometryDataSet Data { get => _data; private set => SetProperty(ref _data, value); }

        /// <summary>
        /// True only when the session entry under the current test's ID exists and is a
        /// stimulus-response result; otherwise result is null.
        /// </summary>
        private bool TryCast(out AlgometryStimulusResponseResult result)
        {
            var test = Current;
            result = test.Session[test.ID] as AlgometryStimulusResponseResult;
            return result != null;
        }

        private AlgometryStimulusResponseTest Current => Convert<AlgometryStimulusResponseTest>();

        public int PrimaryChannel => Current.PrimaryChannel;

        public bool SecondCuff => Current.SecondCuff;

        /// <summary>
        /// Prefers the limit recorded with the result and falls back to the configured test limit;
        /// MaximalTime below works the same way.
        /// </summary>
        public double MaximalPressure => TryCast(out AlgometryStimulusResponseResult result) ? result.MaximalPressure : Current.MaximalPressure;

        public double MaximalTime => TryCast(out AlgometryStimulusResponseResult result) ? result.MaximalTime : Current.MaximalTime;

        /// <summary>
        /// Cuff label, for example "1 + 2" when a second cuff is used, and otherwise just the
        /// primary channel, such as "1".
        /// </summary>
        public string StimulatingCuffs => SecondCuff ? "1 + 2" : $"{PrimaryChannel}";

        protected override void DoFocus()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))            
                Data = new AlgometryDataSet(result, Current.State);            
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnAborted()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))            
                Data = new AlgometryDataSet(result, Current.State);            
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnAccepted()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))
                Data = new AlgometryDataSet(result, Current.State);
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnPaused()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))
                Data = new AlgometryDataSet(result, Current.State);
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnPending()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))
                Data = new AlgometryDataSet(result, Current.State);
            else
                Data = new AlgometryDataSet();
        }

        protected override void OnRestarted()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))
                Data = new AlgometryDataSet(result, Current.State);
            else
                Data = new AlgometryDataSet();
        }

        /// <summary>
        /// With no result yet, Data keeps the set it held before instead of being reset to the
        /// placeholder; OnStarted does the same.
        /// </summary>
        protected override void OnRun()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))
                Data = new AlgometryDataSet(result, Current.State);
        }

        protected override void OnStarted()
        {
            if (TryCast(out AlgometryStimulusResponseResult result))
                Data = new AlgometryDataSet(result, Current.State);
        }
    }
}
