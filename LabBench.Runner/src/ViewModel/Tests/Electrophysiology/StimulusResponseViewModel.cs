/*
 * Shows the latest recorded sweep of a stimulus-response test together with a curve that pairs
 * each applied intensity with its measured response. DoFocus, OnRun and OnPending refresh both
 * from the session's matching result. OnStarted only reads the offset and the T1 and T2 window,
 * then clears the curve and the signal. The curve is one list changed in place, so after every
 * change Notify is called with Curve's name.
 */
using LabBench.Core.Tests;
using LabBench.Core.Tests.ElectroPhysiology.StimulusResponse;
using System;
using System.Collections.Generic;

namespace LabBench.Runner.ViewModel.Tests.Electrophysiology
{
	public class StimulusResponseViewModel : TestViewModel
	{
		private SRTest Current => Convert<SRTest>();

		public double SampleRate => Current.SampleRate;

		public double Toffset { get; private set; }

		public double[] Signal
		{
			get => _signal;
			private set => SetProperty(ref _signal, value, nameof(Signal));
		}

		public double T1 { get; private set; }

		public double T2 { get; private set; }

		public class Point
		{
			public Point(double x, double y)
			{
				X = x;
				Y = y;
			}

			public double X { get; }
			public double Y { get; }
		}

		/// <summary>
		/// Always returns the same list instance; consumers learn of a rebuild only through the
		/// Notify call that follows it.
		/// </summary>
		public IList<Point> Curve => _curve;

		private readonly List<Point> _curve = new List<Point>();


		public StimulusResponseViewModel(LabBench.Core.Test test, SessionViewModel model) : base(test, model)
		{

		}

		private bool TryCast(out SRResult result)
		{
			SRTest test = Current;
			result = test.Session[test.ID] as SRResult;
			return result != null;
		}

		private double GetTimeOffset()
		{
			if (TryCast(out SRResult result))
			{
				return result.Toffset;
			}
			else
				return 0;
		}

		protected override void DoFocus()
		{
			if (TryCast(out SRResult result))
			{
				Toffset = GetTimeOffset();
				T1 = result.Region.T1;
				T2 = result.Region.T2;
				UpdateResults(result);
			}
			else
			{
				Signal = null;
				_curve.Clear();
				Notify(nameof(Curve));
			}
		}

		protected override void OnStarted()
		{
			if (TryCast(out SRResult result))
			{
				Toffset = GetTimeOffset();

				T1 = result.Region.T1;
				T2 = result.Region.T2;
				_curve.Clear();
				Notify(nameof(Curve));
				Signal = null;
			}
		}

		protected override void OnRun()
		{
			if (TryCast(out SRResult result))
			{
				UpdateResults(result);
			}
		}

		/// <summary>
		/// The curve is rebuilt only when at least one sweep exists, pairing entries by index, so
		/// Responses needs at least as many entries as Intensities. For example, Intensities {1, 2}
		/// and Responses {0.3, 0.8} give the points (1, 0.3) and (2, 0.8).
		/// </summary>
		private void UpdateResults(SRResult result)
		{
			if (result == null)
				return;

			if (result.Sweeps.Count > 0)
			{
				var sweep = result.Sweeps[result.Sweeps.Count - 1];
				Signal = sweep.Channels[result.Channel].Values;

				_curve.Clear();
				for (int i = 0; i < result.Intensities.Count; i++)
				{
					_curve.Add(new Point(result.Intensities[i], result.Responses[i]));
				}
				Notify(nameof(Curve));
			}
		}

		private double[] _signal;

		protected override void OnAborted()
		{
			
		}

		protected override void OnAccepted()
		{
			
		}

		protected override void OnRestarted()
		{
			
		}

		protected override void OnPaused()
		{
			
		}

		protected override void OnPending()
		{
			// The sweep that ends the test comes with this update, not with a running one.
			OnRun();
		}
	}
}
