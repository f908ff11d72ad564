/*
 * Builds chart data for a conditioned pain rating test: stimulation and conditioning pressure over
 * time, plus PDT and PTT figures. Most hooks and the constructor rebuild Data from the session's
 * matching result and the test's current state, and fall back to an empty data set when there is
 * no result. OnRun and OnStarted leave Data unchanged in that case. A value of -1 in PDT or PTT
 * marks a figure that is not available. The conditioning cuff is always the other one of the two
 * cuffs.
 */
using LabBench.Core;
using LabBench.Core.Tests.Algometry.ConditionedPainRating;
using System;
using System.Collections.Generic;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
	public class AlgometryConditionedPainRatingViewModel : TestViewModel
	{
		public class AlgometryDataSet
		{
			/// <summary>
			/// Empty placeholder: one zero sample per series and both statistics set to -1.
			/// </summary>
			public AlgometryDataSet(TestState state)
			{
				StimulationPressure = new List<double>() { 0 };
				ConditioningPressure = new List<double>() { 0 };
				Time = new List<double>() { 0 };
				ResetStatistics();
			}
			/// <summary>
			/// The state decides whether PTT may be shown; see UpdateStatistics.
			/// </summary>
			public AlgometryDataSet(AlgometryConditionedPainRatingResult result, TestState state)
			{
				StimulationPressure = result.Pressure;
				ConditioningPressure = result.ConditioningPressure;
				Time = CreateTime(result.Pressure.Count);
				UpdateStatistics(result, state);
			}

			private void ResetStatistics()
			{
				PDT = -1;
				PTT = -1;
			}

			/// <summary>
			/// With no pressure samples both figures are -1. While the test is RUNNING, PDT comes
			/// from the result but PTT stays -1. In any other state both come from the result.
			/// </summary>
			private void UpdateStatistics(AlgometryConditionedPainRatingResult result, TestState state)
			{
				if (result.Pressure.Count > 0)
				{
					PTT = state != TestState.RUNNING ? result.PTT : -1;
					PDT = result.PDT;
				}
				else
				{
					PDT = -1;
					PTT = -1;
				}
			}

			/// <summary>
			/// Same fixed 0.05 step as the pressure samples; for example, count 2 gives 0 and 0.05.
			/// </summary>
			private IList<double> CreateTime(int count)
			{
				List<double> times = new List<double>();
				var dt = 0.05;
				double t = 0;
				for (int i = 0; i < count; i++)
				{
					times.Add(t);
					t += dt;
				}
				return times.AsReadOnly();
			}

			public double PTT { get; private set; }
			public double PDT { get; private set; }
			public IList<double> StimulationPressure { get; }
			public IList<double> ConditioningPressure { get; }

			public IList<double> Time { get; }
		}

		/// <summary>
		/// Uses the state of the passed test here; the later hooks read it through Current instead.
		/// </summary>
		public AlgometryConditionedPainRatingViewModel(LabBench.Core.Test test, SessionViewModel sessionModel) : base(test, sessionModel)
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, test.State);
			}
			else
			{
				Data = new AlgometryDataSet(test.State);
			}
		}

		private AlgometryConditionedPainRatingTest Current => Convert<AlgometryConditionedPainRatingTest>();

		public int PrimaryChannel => Current.PrimaryChannel;

		public double MaximalPressure
		{
			get
			{
				if (TryCast(out AlgometryConditionedPainRatingResult result))
				{
					return result.MaximalPressure;
				}
				else
				{
					return Current.MaximalPressure;
				}
			}
		}

		public double MaximalTime
		{
			get
			{
				if (TryCast(out AlgometryConditionedPainRatingResult result))
				{
					return result.MaximalTime;
				}
				else
				{
					return Current.MaximalTime;
				}
			}
		}


		public string StimulatingCuffs => $"{PrimaryChannel}";

		/// <summary>
		/// Primary channel 1 maps to cuff "2", and any other primary channel maps to "1".
		/// </summary>
		public string ConditioningCuffs => PrimaryChannel == 1 ? "2" : "1";

		public AlgometryDataSet Data
		{
			get => _data;
			private set => SetProperty(ref _data, value, nameof(Data));
		}

		private bool TryCast(out AlgometryConditionedPainRatingResult result)
		{
			var test = Current;
			result = test.Session[test.ID] as AlgometryConditionedPainRatingResult;
			return result != null;
		}

		private AlgometryDataSet _data;

		protected override void DoFocus()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
			else
			{
				Data = new AlgometryDataSet(Current.State);
			}
		}

		protected override void OnAborted()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
			else
			{
				Data = new AlgometryDataSet(Current.State);
			}
		}

		protected override void OnAccepted()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
			else
			{
				Data = new AlgometryDataSet(Current.State);
			}
		}

		protected override void OnPaused()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
			else
			{
				Data = new AlgometryDataSet(Current.State);
			}
		}

		protected override void OnPending()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
			else
			{
				Data = new AlgometryDataSet(Current.State);
			}
		}

		protected override void OnRestarted()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
			else
			{
				Data = new AlgometryDataSet(Current.State);
			}
		}

		/// <summary>
		/// Keeps the previous Data when there is no result instead of resetting it.
		/// </summary>
		protected override void OnRun()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
		}

		protected override void OnStarted()
		{
			if (TryCast(out AlgometryConditionedPainRatingResult result))
			{
				Data = new AlgometryDataSet(result, Current.State);
			}
		}
	}
}
