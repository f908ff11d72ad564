/*
 * Exposes a static temporal summation rating algometry test for display. A nested data set holds
 * the pressure series, a generated time axis, and the PDT and PTT statistics, with -1 marking a
 * missing value. Every lifecycle callback rebuilds that set from the session's result for this
 * test, found by its ID. If the result is absent or of another type, the callback falls back to a
 * one-point zero placeholder. OnRun and OnStarted are the exceptions and keep the current data
 * instead.
 */
using System.Collections.Generic;
using System.Linq;

using LabBench.Core;
using LabBench.Core.Tests.Algometry.StaticTemporalSummationRating;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
	public class AlgometryStaticTemporalSummationRatingViewModel : TestViewModel
	{
		public AlgometryStaticTemporalSummationRatingViewModel(Test test, SessionViewModel model)
			: base(test, model)
		{
			// This is the same result-or-placeholder choice that the lifecycle callbacks repeat,
			// so the view has data from construction onward.
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, test.State);
			else
				Data = new AlgometryDataSet();
		}

		// Properties

		private AlgometryStaticTemporalSummationRatingTest Current => Convert<AlgometryStaticTemporalSummationRatingTest>();
		public int PrimaryChannel => Current.PrimaryChannel;
		public bool SecondCuff => Current.SecondCuff;
		/// <summary>
		/// A stored result's limits replace the configured ones whenever a result exists.
		/// </summary>
		public double MaximalPressure => TryCast(out AlgometryStaticTemporalSummationRatingResult result) ? result.MaximalPressure : Current.MaximalPressure;
		public double MaximalTime => TryCast(out AlgometryStaticTemporalSummationRatingResult result) ? result.MaximalTime : Current.MaximalTime;
		/// <summary>
		/// When the second cuff is used, both cuffs are listed and the primary channel is not
		/// shown.
		/// </summary>
		public string StimulatingCuffs => SecondCuff ? $"1 + 2" : $"{PrimaryChannel}";

		private AlgometryDataSet _data;
		public AlgometryDataSet Data { get => _data; private set => SetProperty(ref _data, value); }

		public class AlgometryDataSet
		{
			/// <summary>
			/// The placeholder has one zero sample in each series, and both statistics are set to
			/// -1.
			/// </summary>
			public AlgometryDataSet()
			{
				StimulationPressure = new List<double> { 0 };
				Time = new List<double> { 0 };

				ResetStatistics();
			}

			public AlgometryDataSet(AlgometryStaticTemporalSummationRatingResult result, TestState state)
			{
				StimulationPressure = result.Pressure;
				// One time value is generated per pressure sample.
				Time = CreateTime(result.Pressure.Count);

				UpdateStatistics(result, state);
			}

			/// <summary>
			/// Produces 0, 0.05, 0.10 and so on by adding 0.05 each step, one value per sample, and
			/// returns the list as read-only. A count of 0 returns an empty list.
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

			private void ResetStatistics()
			{
				PDT = -1;
				PTT = -1;
			}

			private void UpdateStatistics(AlgometryStaticTemporalSummationRatingResult result, TestState state)
			{
				// An empty pressure series means nothing was recorded, so both statistics fall
				// back to -1 even though the result exists.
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

			public double PTT { get; private set; }
			public double PDT { get; private set; }
			public IList<double> StimulationPressure { get; }
			public IList<double> Time { get; }
		}

		// Methods

		private bool TryCast(out AlgometryStaticTemporalSummationRatingResult result) =>
			(result = Current.Session[Current.ID] as AlgometryStaticTemporalSummationRatingResult) != null;

		// Events

		protected override void DoFocus()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnAborted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnAccepted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnPaused()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnPending()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnRestarted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet();		
		}
		/// <summary>
		/// When no result is found, the current data set stays in place here.
		/// </summary>
		protected override void OnRun()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
		}
		protected override void OnStarted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationRatingResult result))
				Data = new AlgometryDataSet(result, Current.State);
		}
	}
}
