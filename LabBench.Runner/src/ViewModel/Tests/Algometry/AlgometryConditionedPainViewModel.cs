/*
 * Presents one conditioned-pain algometry test as bindable data. The pressure, VAS and time series
 * and the threshold statistics are packed into a nested data set. Each lifecycle callback rebuilds
 * that data set from the session's stored result for this test. When no matching result exists, a
 * one-point placeholder of zeros is used. Cuff labels and maximal pressure and time are read on
 * demand, and the stored result takes precedence over the test's configured values.
 */
using System.Collections.Generic;
using System.Linq;

using LabBench.Core;
using LabBench.Core.Tests.Algometry.ConditionedPain;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
	public class AlgometryConditionedPainViewModel : TestViewModel
	{
		public AlgometryConditionedPainViewModel(Test test, SessionViewModel model)
			: base(test, model)
		{
			// The result is looked up in the session under the test's ID. A missing entry and an
			// entry of another result type both lead to the zero placeholder.
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, test.State);
			else
				Data = new AlgometryDataSet(test.State);
		}

		// Properties

		private AlgometryConditionedPainTest Current => Convert<AlgometryConditionedPainTest>();
		public int PrimaryChannel => Current.PrimaryChannel;
		/// <summary>
		/// Values from a stored result take priority over the test configuration, so a finished run
		/// shows the limits it was recorded with.
		/// </summary>
		public double MaximalPressure => TryCast(out AlgometryConditionedPainResult result) ? result.MaximalPressure : Current.MaximalPressure;
		public double MaximalTime => TryCast(out AlgometryConditionedPainResult result) ? result.MaximalTime : Current.MaximalTime;
		public string StimulatingCuffs => $"{PrimaryChannel}";
		/// <summary>
		/// The conditioning cuff is whichever of the two cuffs is not stimulating. For example, a
		/// primary channel of 2 gives "1"; any value other than 1 also gives "1".
		/// </summary>
		public string ConditioningCuffs => PrimaryChannel == 1 ? "2" : "1";
		private AlgometryDataSet _data;
		public AlgometryDataSet Data { get => _data; private set => SetProperty(ref _data, value); }

		public class AlgometryDataSet
		{
			/// <summary>
			/// Each series holds a single 0, so a bound plot still has one point to draw before any
			/// result exists.
			/// </summary>
			public AlgometryDataSet(TestState state)
			{
				StimulationPressure = new List<double> { 0 };
				ConditioningPressure = new List<double> { 0 };
				VAS = new List<double> { 0 };
				Time = new List<double> { 0 }; 

				ResetStatistics();
			}

			/// <summary>
			/// The data set holds the result's own list instances for the series.
			/// </summary>
			public AlgometryDataSet(AlgometryConditionedPainResult result, TestState state)
			{
				StimulationPressure = result.StimulationPressure;
				ConditioningPressure = result.ConditioningPressure;
				VAS = result.VAS;
				// The time axis is sized from the stimulation pressure series only.
				Time = CreateTime(result.StimulationPressure.Count);

				UpdateStatistics(result, state);
			}

			private void ResetStatistics()
			{
				// -1 marks a statistic that has no value to show.
				VASPDT = -1;
				PDT = -1;
				PTT = -1;
				PTL = -1;
			}

			private void UpdateStatistics(AlgometryConditionedPainResult result, TestState state)
			{
				VASPDT = result.VASPainDetectionThreshold;
				
				if (result.VAS.Count > 0)
				{
					// PDT is shown only when some VAS rating is strictly above the VAS detection
					// threshold. For example, a peak VAS of 0.3 against a threshold of 0.1 shows
					// result.PDT, while a peak equal to the threshold gives -1.
					PDT = result.VAS.Max() > result.VASPainDetectionThreshold ? result.PDT : -1; 
					// An aborted run's data is discarded by the session, so a result shown here
					// always holds its tolerance values.
					PTT = result.PTT;
					PTL = result.PTL;
				}
				else
				{
					// With no VAS samples, no statistic except VASPDT is shown.
					PDT = -1;
					PTT = -1;
					PTL = -1;
				}
			}

			/// <summary>
			/// Builds a read-only axis that starts at 0 and grows by 0.05 per sample, built by
			/// repeated addition. For example, a count of 3 gives 0, 0.05 and about 0.1. A count of
			/// 0 gives an empty axis.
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

			public double VASPDT { get; private set; }
			public double PTT { get; private set; }
			public double PTL { get; private set; }
			public double PDT { get; private set; }
			public IList<double> StimulationPressure { get; }
			public IList<double> ConditioningPressure { get; }
			public IList<double> VAS { get; }
			public IList<double> Time { get; }
		}

		// Methods

		private bool TryCast(out AlgometryConditionedPainResult result) =>
			(result = Current.Session[Current.ID] as AlgometryConditionedPainResult) != null;

		// Events

		protected override void DoFocus()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);		
		}
		protected override void OnAborted()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);		
		}
		protected override void OnAccepted()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnPaused()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);		
		}
		protected override void OnPending()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		protected override void OnRestarted()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
			else
				Data = new AlgometryDataSet(Current.State);
		}
		/// <summary>
		/// Unlike the other callbacks, this one and OnStarted keep the previous data set when no
		/// result exists, rather than resetting it to the placeholder.
		/// </summary>
		protected override void OnRun()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);

		}
		protected override void OnStarted()
		{
			if (TryCast(out AlgometryConditionedPainResult result))
				Data = new AlgometryDataSet(result, Current.State);
		}
	}
}
