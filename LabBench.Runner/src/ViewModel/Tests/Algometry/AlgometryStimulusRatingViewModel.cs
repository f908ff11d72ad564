/*
 * Prepares a stimulus rating algometry test for display. A nested data set holds the pressure
 * series, a time axis with one entry per sample, and the PDT and PTT statistics, with -1 standing
 * for no value. The constructor and each lifecycle callback rebuild the data from the session's
 * result for this test, looked up by ID. When no such result exists, a one-point zero placeholder
 * is used, except in OnRun and OnStarted, which keep the current data. Limits come from the result
 * when one exists and from the test otherwise.
 */
using System.Collections.Generic;
using System.Linq;

using LabBench.Core;
using LabBench.Core.Tests.Algometry.StimulusRating;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
	public class AlgometryStimulusRatingViewModel : TestViewModel
	{
		public AlgometryStimulusRatingViewModel(Test test, SessionViewModel model)
			: base(test, model)
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, test.State);
			else
				Data = new AlgometryDataSet(test.State);
		}

		// Properties

		private AlgometryStimulusRatingTest Current => Convert<AlgometryStimulusRatingTest>();
		/// <summary>
		/// Unlike the other algometry views, the primary channel here is the test's label string
		/// rather than a channel number.
		/// </summary>
		public string PrimaryChannel => Current.PrimaryChannelLabel;
		public bool SecondCuff => Current.SecondCuff;
		public double MaximalPressure => TryCast(out AlgometryStimulusRatingResult result) ? result.MaximalPressure : Current.MaximalPressure;
		public double MaximalTime => TryCast(out AlgometryStimulusRatingResult result) ? result.MaximalTime : Current.MaximalTime;
		/// <summary>
		/// Selecting the second cuff shows both cuffs regardless of the primary channel label.
		/// </summary>
		public string StimulatingCuffs => SecondCuff ? $"1 + 2" : $"{PrimaryChannel}";
		private AlgometryDataSet _data;
		public AlgometryDataSet Data { get => _data; private set => SetProperty(ref _data, value); }

		public class AlgometryDataSet
		{
			/// <summary>
			/// Gives one zero pressure sample at time 0, with both statistics reset to -1.
			/// </summary>
			public AlgometryDataSet(TestState state)
			{
				Pressure = new List<double> { 0 };
				Time = new List<double> { 0 }; 

				ResetStatistics();
			}

			public AlgometryDataSet(AlgometryStimulusRatingResult result, TestState state)
			{
				Pressure = result.Pressure;
				// The time axis is derived from the pressure count. For example, 4 samples give 0,
				// 0.05, about 0.1 and about 0.15.
				Time = CreateTime(result.Pressure.Count);

				UpdateStatistics(result, state);
			}

			private void ResetStatistics()
			{
				PDT = -1;
				PTT = -1;
			}

			private void UpdateStatistics(AlgometryStimulusRatingResult result, TestState state)
			{
				// A result whose pressure series is empty is treated like no result for the
				// statistics, so both become -1.
				if (result.Pressure.Count > 0)
				{
					PDT = result.PDT;
					// An aborted run's data is discarded by the session, so tolerance is always shown.
					PTT = result.PTT;
				}
				else
				{
					PDT = -1;
					PTT = -1;
				}
			}

			/// <summary>
			/// Each value is the previous one plus 0.05, starting at 0. The list is returned
			/// read-only, and a count of 0 returns it empty.
			/// </summary>
			private IList<double> CreateTime(int count)
			{
				List<double> time = new List<double>();

				double step = 0.05;
				double value = 0;
				
				for (int n = 0;  n < count; n++)
				{
					time.Add(value);
					value = value + step;
				}

				return time.AsReadOnly();
			}

			public double PTT { get; private set; }
			public double PDT { get; private set; }
			public IList<double> Pressure { get; }
			public IList<double> Time { get; }
		}

		// Methods
        
        private bool TryCast(out AlgometryStimulusRatingResult result) =>
            (result = Current.Session[Current.ID] as AlgometryStimulusRatingResult) != null;

		// Events

		protected override void DoFocus()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnAborted()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnAccepted()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnPaused()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnPending()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnRestarted()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		/// <summary>
		/// With no result found, the data set from the previous callback stays bound.
		/// </summary>
		protected override void OnRun()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
		}
		protected override void OnStarted()
		{
			if (TryCast(out AlgometryStimulusRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
		}
	}
}
