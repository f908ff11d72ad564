/*
 * Shows a cold pressor test's outcome and state. The test's result, found in the session under the
 * test's ID, is copied into a DataSet snapshot, and the test's cold pressor state is mirrored into
 * a bindable property. UpdateData does both and runs on focus and on every lifecycle event.
 * TimeLimit, Time, Measurement and Running read straight from the test on each access. The
 * constructor fills only the snapshot, so ColdPressorState keeps its default value until the first
 * event.
 */
using System;
using LabBench.Core.Tests.Psychophysics.ColdPresser;

namespace LabBench.Runner.ViewModel.Tests.Psychophysics
{
    public class ColdPressorViewModel : TestViewModel
    {
        /// <summary>
        /// Holds copies of the result values. Its auto-properties raise no change notification, so
        /// later result changes are seen only when a new DataSet replaces Data.
        /// </summary>
        public class DataSet
        {
            public DataSet(ColdPressorResult result)
            {
                PDT = result.PDT;
                PTT = result.PTT;
                Responder = result.Responder;
            }

            public DataSet()
            {
                // With no result, PDT and PTT are set to -1 and Responder to false, which is what
                // the view shows before any result exists.
                PDT = PTT = -1;
                Responder = false;
            }
            public double PDT { get; set; }
            public double PTT { get; set; }
            public bool Responder { get; set; }

        }
        private DataSet _data;
        private ColdPressorState _state;

        private ColdPressorTest Current
        {
            get { return Convert<ColdPressorTest>(); }
        }

        public DataSet Data
        {
            get { return _data; }
            private set { SetProperty(ref _data, value, "Data"); }
        }

        public ColdPressorState ColdPressorState
        {
            get { return _state; }
            set { SetProperty(ref _state, value,"ColdPressorState"); }
        }

        public double TimeLimit
        {
            get
            {
                return Current.TimeLimit;
            }
        }

        public double Time
        {
            get
            {
                return Current.Time;
            }
        }
        public LabBench.Core.Tests.PainThresholdMeasurement Measurement
        {
            get
            {
                return Current.Measurement;
            }
        }

        public bool Running
        {
            get
            {
                // True only in RUNNING; paused or pending states read as not running.
                return Current.State == LabBench.Core.TestState.RUNNING;
            }
        }
            
        public ColdPressorViewModel(LabBench.Core.Test test, SessionViewModel model) : base(test, model)
        {
            if (TryCast(out ColdPressorResult result))
            {
                Data = new DataSet(result);
            }
            else
            {
                Data = new DataSet();
            }
        }
        /// <summary>
        /// Returns false, with result null, whenever the session entry for the test's ID is not a
        /// ColdPressorResult, including when that entry is null.
        /// </summary>
        private bool TryCast(out ColdPressorResult result)
        {
            ColdPressorTest test = Current;

            result = test.Session[test.ID] as ColdPressorResult;
            return result != null;
        }

        private void UpdateData()
        {
            if (TryCast(out ColdPressorResult result))
            {
                // A fresh DataSet instance is built on each refresh instead of changing the old
                // one's properties, because only the Data setter notifies the view.
                Data = new DataSet(result);
            }
            else
            {
                Data = new DataSet();
            }

            // The state is copied after Data, so both reflect the same refresh.
            ColdPressorState = Current.ColdPressorState;
        }

        protected override void DoFocus() => UpdateData();

        protected override void OnAborted() => UpdateData();

        protected override void OnAccepted() => UpdateData();

        protected override void OnPaused() => UpdateData();

        protected override void OnPending() => UpdateData();

        protected override void OnRestarted() => UpdateData();

        protected override void OnRun() => UpdateData();

        protected override void OnStarted() => UpdateData();
    }
}
