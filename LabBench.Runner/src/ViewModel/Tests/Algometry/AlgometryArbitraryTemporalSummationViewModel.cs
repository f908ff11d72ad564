/*
 * Turns the stored result of an arbitrary temporal summation pressure test into chart data that
 * the view can bind to. Each lifecycle hook looks up this test's entry in the session. If the
 * entry is a matching result, the hook wraps its pressure, VAS and response series in a new
 * AlgometryDataSet; otherwise it uses an empty one. Response positions and nominal stimulus
 * pressures live in two fields that CalculateResponsePosition fills. The constructor, DoFocus,
 * OnAborted and OnStarted recompute them, while the other hooks reuse whatever was computed last.
 * MaximalPressure and MaximalTime prefer the result's values and fall back to the test's settings.
 */
using LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabBench.Runner.ViewModel.Tests.Algometry
{
	public class AlgometryArbitraryTemporalSummationViewModel : TestViewModel
	{
		/// <summary>
		/// Immutable snapshot handed to the view; a new instance replaces Data on every refresh
		/// instead of being updated in place.
		/// </summary>
		public class AlgometryDataSet
		{
			/// <summary>
			/// Placeholder used when no result exists yet: one zero sample per series, so the
			/// pressure, VAS and time lists line up, while the response series stay null.
			/// </summary>
			public AlgometryDataSet()
			{
				StimulationPressure = new List<double>() { 0 };
				VAS = new List<double>() { 0 };
				Time = new List<double>() { 0 };
				Responses = null;
				ResponseTime = null;
				Stimulus = null;
				ResponseLocation = null;
			}

			/// <summary>
			/// Time is sized from the stimulation pressure count, not the VAS count, so the time
			/// axis matches the pressure series sample for sample.
			/// </summary>
			public AlgometryDataSet(AlgometryArbitraryTemporalSummationResult result, IList<double> location, IList<double> stimulus)
			{
				StimulationPressure = result.StimulationPressure;
				VAS = result.VAS;
				Time = CreateTime(result.StimulationPressure.Count);
				Responses = result.Responses;
				ResponseTime = result.ResponseTime;
				Stimulus = stimulus;
				ResponseLocation = location;
			}

			/// <summary>
			/// Evenly spaced axis starting at zero with a fixed step of 0.05 per sample; for
			/// example, count 3 gives 0, 0.05, 0.10, and count 0 gives an empty list.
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

			public IList<double> StimulationPressure { get; }
			public IList<double> VAS { get; }
			public IList<double> Time { get; }
			public IList<double> Responses { get; }
			public IList<double> ResponseTime { get; }
			public IList<double> ResponseLocation { get; }
			public IList<double> Stimulus { get; }
		}

		public AlgometryDataSet Data
		{
			get => _data;
			private set => SetProperty(ref _data, value, nameof(Data));
		}

		/// <summary>
		/// The as-cast yields null when the session entry for this test ID is not this result type,
		/// which every caller treats as "no data yet".
		/// </summary>
		private bool TryCast(out AlgometryArbitraryTemporalSummationResult result)
		{
			var test = Current;
			result = test.Session[test.ID] as AlgometryArbitraryTemporalSummationResult;
			return result != null;
		}

		private AlgometryArbitraryTemporalSummationTest Current => Convert<AlgometryArbitraryTemporalSummationTest>();

		public int PrimaryChannel => Current.PrimaryChannel;

		public bool SecondCuff => Current.SecondCuff;

		private AlgometryDataSet _data;

		public double MaximalPressure
		{
			get
			{
				if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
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
				if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
				{
					return result.MaximalTime;
				}
				else
				{
					return Current.MaximalTime;
				}
			}
		}


		/// <summary>
		/// With a second cuff both cuffs stimulate ("1 + 2"); otherwise only the primary channel
		/// number is shown, e.g. "2".
		/// </summary>
		public string StimulatingCuffs => SecondCuff ? "1 + 2" : $"{PrimaryChannel}";


		public AlgometryArbitraryTemporalSummationViewModel(LabBench.Core.Test test, SessionViewModel model) : base(test, model)
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				CalculateResponsePosition(result);
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		/// <summary>
		/// Shared between hooks and null until a recompute runs with a result; each recompute
		/// assigns new lists, so earlier data sets keep the lists they were built with.
		/// </summary>
		private List<double> responseLocation = null;
		private List<double> stimulus = null;

		
		/// <summary>
		/// Each stimulus is placed at the running sum of the on and off times of all earlier
		/// stimuli. For example, TimeOn {1, 1, 1} and TimeOff {2, 3, 2} give positions 0, 3, 7.
		/// TimeOn and TimeOff must hold at least NumberOfStimuli entries.
		/// </summary>
		private void CalculateResponsePosition(AlgometryArbitraryTemporalSummationResult result)
		{
			if (result == null)
				return;

			stimulus = result.NominalStimulatingPressure.Select(v => v.Value).ToList(); 

			responseLocation = new List<double>();
			double position = 0;
			for (int i=0; i<result.NumberOfStimuli; i++)
			{
				responseLocation.Add(position);
				position += result.TimeOn[i].Value + result.TimeOff[i].Value;
			}
		}

		protected override void DoFocus()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				CalculateResponsePosition(result);
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		protected override void OnAborted()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				CalculateResponsePosition(result);
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		/// <summary>
		/// Reuses the last computed locations and stimuli, so if no earlier hook recomputed them
		/// they are passed on as null.
		/// </summary>
		protected override void OnAccepted()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		protected override void OnPaused()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		protected override void OnPending()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		protected override void OnRestarted()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
			else
			{
				Data = new AlgometryDataSet();
			}
		}

		/// <summary>
		/// With no result Data is left as it was rather than reset to the empty placeholder.
		/// </summary>
		protected override void OnRun()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
		}

		protected override void OnStarted()
		{
			if (TryCast(out AlgometryArbitraryTemporalSummationResult result))
			{
				CalculateResponsePosition(result);
				Data = new AlgometryDataSet(result, responseLocation, stimulus);
			}
		}
	}
}
