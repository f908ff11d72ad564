/*
 * Holds the display data for a static temporal summation algometry test: the stimulation pressure
 * and VAS series and a time axis built from the sample count. No threshold statistics are
 * computed. Every lifecycle callback looks up this test's result in the session by ID and rebuilds
 * the data set from it. Most callbacks fall back to one-point zero series when no matching result
 * is present. OnRun and OnStarted leave the existing data unchanged in that case.
 */
using System.Collections.Generic;
using System.Linq;

using LabBench.Core;
using LabBench.Core.Tests.Algometry.StaticTemporalSummation;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
	public class AlgometryStaticTemporalSummationViewModel : TestViewModel
	{
		public AlgometryStaticTemporalSummationViewModel(Test test, SessionViewModel model)
			: base(test, model)
		{
			// A session entry that is missing or of a different result type yields the zero
			// placeholder.
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();
		}

		// Properties

		private AlgometryStaticTemporalSummationTest Current => Convert<AlgometryStaticTemporalSummationTest>();
		public int PrimaryChannel => Current.PrimaryChannel;
		public bool SecondCuff => Current.SecondCuff;
		/// <summary>
		/// A recorded result's values are used before the test's configured values.
		/// </summary>
		public double MaximalPressure => TryCast(out AlgometryStaticTemporalSummationResult result) ? result.MaximalPressure : Current.MaximalPressure;
		public double MaximalTime => TryCast(out AlgometryStaticTemporalSummationResult result) ? result.MaximalTime : Current.MaximalTime;
		public string StimulatingCuffs => SecondCuff ? $"1 + 2" : $"{PrimaryChannel}";
		private AlgometryDataSet _data;
		public AlgometryDataSet Data { get => _data; private set => SetProperty(ref _data, value); }

		public class AlgometryDataSet
		{
			/// <summary>
			/// Single zero entries give a bound chart one point to draw before data arrives.
			/// </summary>
			public AlgometryDataSet()
			{
				StimulationPressure = new List<double> { 0 };
				VAS = new List<double> { 0 };
				Time = new List<double> { 0 };
			}

			public AlgometryDataSet(AlgometryStaticTemporalSummationResult result)
			{
				StimulationPressure = result.StimulationPressure;
				VAS = result.VAS;
				// The time axis length follows the stimulation pressure series. The VAS series is
				// assigned as it is.
				Time = CreateTime(result.StimulationPressure.Count);
			}

			/// <summary>
			/// Each sample adds 0.05 to the previous time value, starting from 0. For example, a
			/// count of 2 gives 0 and 0.05. The list is returned read-only.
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

			public IList<double> StimulationPressure { get; }
			public IList<double> VAS { get; }
			public IList<double> Time { get; }
		}

		// Methods

		private bool TryCast(out AlgometryStaticTemporalSummationResult result) =>
			(result = Current.Session[Current.ID] as AlgometryStaticTemporalSummationResult) != null;

		// Events

		protected override void DoFocus()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnAborted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnAccepted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnPaused()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnPending()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();		
		}
		protected override void OnRestarted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
			else
				Data = new AlgometryDataSet();		
		}
		/// <summary>
		/// There is no else branch here or in OnStarted, so without a result the last data set
		/// remains bound.
		/// </summary>
		protected override void OnRun()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
		}
		protected override void OnStarted()
		{
			if (TryCast(out AlgometryStaticTemporalSummationResult result))
				Data = new AlgometryDataSet(result);
		}
	}
}
