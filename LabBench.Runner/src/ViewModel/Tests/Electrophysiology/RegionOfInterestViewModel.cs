/*
 * Runs one stimulation at a time for an electrophysiology region-of-interest test and analyses the
 * last recorded sweep inside a time window bounded by T1 and T2. Stimulate notes the current sweep
 * count, starts the stimulation and disables the controls. OnRun then polls until the result's
 * sweep count changes, loads the newest sweep, analyses it and enables the controls again. Edits
 * to the window or threshold are written into the result's Region and re-analysed with the
 * SampleRate and Toffset read in DoFocus or OnStarted. While controls are disabled, intensity
 * changes, new stimulations and acceptance are all ignored.
 */
using LabBench.Core.Tests;
using LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest;
using LabBench.Interface;
using System;

namespace LabBench.Runner.ViewModel.Tests.Electrophysiology
{
	public class RegionOfInterestViewModel : TestViewModel
	{
		private ROITest Current => Convert<ROITest>();

		public double Intensity
		{
			get => _intensity;
			private set => SetProperty(ref _intensity, value, nameof(Intensity));
		}

		public string ROIDescription
		{
			get => _ROIDescription;
			private set => SetProperty(ref _ROIDescription, value, nameof(ROIDescription));
		}
		public string AnalysisDescription
		{
			get => _analysisDescription;
			private set => SetProperty(ref _analysisDescription, value, nameof(AnalysisDescription));
		}
		public string ResponseDescription
		{
			get => _ResponseDescription;
			private set => SetProperty(ref _ResponseDescription, value, nameof(ResponseDescription));
		}

		public double T1
		{
			get => _t1;
			private set => SetProperty(ref _t1, value, nameof(T1));
		}

		public double T2
		{
			get => _t2;
			private set => SetProperty(ref _t2, value, nameof(T2));
		}

		public double Threshold
		{
			get => _threshold;
			private set => SetProperty(ref _threshold, value, nameof(Threshold));
		}

		public double[] Signal
		{
			get => _signal;
			set => SetProperty(ref _signal, value, nameof(Signal));
		}

		public double[] ROI
		{
			get => _roi;
			private set => SetProperty(ref _roi, value, nameof(ROI));
		}

		public bool ControlEnabled
		{
			get => _contolEnabled;
			private set => SetProperty(ref _contolEnabled, value, nameof(ControlEnabled));
		}

		public double Value
		{
			get => _value;
			private set => SetProperty(ref _value, value, nameof(Value));
		}

		public bool Active
		{
			get => _active;
			private set => SetProperty(ref _active, value, nameof(Active));
		}

		/// <summary>
		/// Read from the result in DoFocus and OnStarted, 0 when no result exists, and passed to
		/// every Region.Analyze call.
		/// </summary>
		public double Toffset { get; private set; }

		public double ThresholdRatio
		{
			get => _thresholdRatio;
			set => SetProperty(ref _thresholdRatio, value, nameof(ThresholdRatio));
		}

		public int SampleRate { get; private set;  }

		public double MaximalIntensity { get; private set; }

		private string _ROIDescription= "ROI";
		private string _analysisDescription = "ANALYSIS";
		private string _ResponseDescription = "N/A";

		/// <summary>
		/// Holds this value only until DoFocus or OnStarted copies the test's current ratio.
		/// </summary>
		private double _thresholdRatio = 50;

		/// <summary>
		/// Controls start enabled so the first stimulation can be triggered.
		/// </summary>
		public RegionOfInterestViewModel(LabBench.Core.Test test, SessionViewModel model) : base(test, model)
		{
			ControlEnabled = true;
		}

		private bool TryCast(out ROIResult result)
		{
			ROITest test = Current;
			result = test.Session[test.ID] as ROIResult;
			return result != null;
		}

		private double GetTimeOffset()
		{
			if (TryCast(out ROIResult result))
			{
				return result.Toffset;
			}
			else
				return 0; 
		}


		/// <summary>
		/// Ignored while a stimulation is pending; the shown intensity is read back from the test,
		/// so the test alone decides the step size.
		/// </summary>
		public void IncraseIntensity()
		{
			if (ControlEnabled)
			{
				Current.IncreaseIntensity();
				Intensity = Current.Intensity;
			}
		}

		public void DecreaseIntensity()
		{
			if (ControlEnabled)
			{
				Current.DecreaseIntensity();
				Intensity = Current.Intensity;
			}
		}

		/// <summary>
		/// Applied only when t1 is strictly below t2 (for example, 10 and 10 is ignored) and a
		/// result exists. The window goes into both the view model and the result region.
		/// Re-analysis runs only once a signal has been loaded, but the window description is
		/// refreshed either way.
		/// </summary>
		public void UpdateROI(double t1, double t2)
		{
			if (t1 < t2)
			{
				if (TryCast(out ROIResult result))
				{
					T1 = t1;
					T2 = t2;
					result.Region.T1 = t1;
					result.Region.T2 = t2;
					if (Signal != null)
					{
						var r = result.Region.Analyze(Signal, SampleRate, Toffset);
						ROI = r.DetrendedSignal;					
						UpdateResponseDescription(r);
					}
					UpdateROIDescription(result);
				}
			}
		}

		/// <summary>
		/// Not gated by ControlEnabled, and the threshold itself is not recomputed until
		/// UpdateThreshold runs.
		/// </summary>
		public void DecreaseThresholdRatio()
		{
			Current.DecreaseThresholdRatio();
			ThresholdRatio = Current.CurrentThresholdRatio;
		}

		public void IncreaseThresholdRatio()
		{
			Current.IncreaseThresholdRatio();
			ThresholdRatio = Current.CurrentThresholdRatio;
		}

		/// <summary>
		/// The test derives a threshold from the loaded signal; only when it reports success is
		/// that threshold applied, which also re-analyses the signal and updates Value.
		/// </summary>
		public void UpdateThreshold()
		{
			if (Signal != null)
			{
				if(Current.SetThreshold(Signal, out double threshold))
				{
					UpdateThreshold(threshold);
					if (TryCast(out ROIResult result))
					{
						if (Signal != null)
						{
							var r = result.Region.Analyze(Signal, SampleRate, Toffset);
							Value = r.Value;							
							UpdateResponseDescription(r);
						}
					}
				}
			}
		}

		/// <summary>
		/// Storing the threshold on the result region makes every later analysis use it; the
		/// analysis description is refreshed even when no signal is loaded.
		/// </summary>
		private void UpdateThreshold(double threshold)
		{
			if (TryCast(out ROIResult result))
			{
				Threshold = threshold;
				result.Region.Threshold = threshold;
				if (Signal != null)
				{
					var r = result.Region.Analyze(Signal, SampleRate, Toffset);
					Value = r.Value;
					UpdateResponseDescription(r);
				}
				UpdateAnalysisDescription(result);
			}
		}

		/// <summary>
		/// Updates Active, the detrended window and the response text, but not Value, which changes
		/// only along the threshold paths.
		/// </summary>
		private void UpdateRoi()
		{
			if (Signal != null)
			{
				if (TryCast(out ROIResult result))
				{
					StimulationResponse r = result.Region.Analyze(Signal, SampleRate, Toffset);
					Active = r.Active;
					ROI = r.DetrendedSignal;
					UpdateResponseDescription(r);
				}
			}
		}

		/// <summary>
		/// For example, T1 12.5 and T2 40 give "12.50 - 40.00ms".
		/// </summary>
		private void UpdateROIDescription(ROIResult result) => ROIDescription = $"{result.Region.T1:0.00} - {result.Region.T2:0.00}ms";

		private void UpdateAnalysisDescription(ROIResult result) => AnalysisDescription = $"{result.Region.Calculation} [ Threshold = {result.Region.Threshold:0.00} ]";

		private void UpdateResponseDescription(StimulationResponse response) => ResponseDescription = $"{response.Value:0.00} [ Active = {response.Active} ]";

		/// <summary>
		/// Sweep count captured when a stimulation starts; OnRun compares against it to detect the
		/// new sweep, and OnStarted resets it to 0.
		/// </summary>
		private int sweepNumber;
		private double _intensity;
		private double _t1;
		private double _t2;
		private double _threshold;
		private double[] _signal;
		private double[] _roi;
		private bool _contolEnabled;
		private double _value;
		private bool _active;

		public void Stimulate()
		{
			if(TryCast(out ROIResult result))
			{
				if (ControlEnabled)
				{
					sweepNumber = result.SweepCount;
					Current.Stimulate();
					ControlEnabled = false;
					Log.Debug("Stimulation started");
				}
			}
		}

		/// <summary>
		/// Completion is detected by any change in the sweep count, not a specific increase; for
		/// example, a count of 3 at Stimulate that becomes 4 loads the newest sweep and re-enables
		/// the controls.
		/// </summary>
		protected override void OnRun()
		{
			if (!ControlEnabled)
			{
				if (TryCast(out ROIResult result))
				{
					if (result.SweepCount != sweepNumber)
					{
						UpdateResults(result);
						ControlEnabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Refused while a stimulation is still waiting for its sweep.
		/// </summary>
		public void Accept()
		{
			if (ControlEnabled)
			{
				Current.CompleteTest();
			}
		}

		/// <summary>
		/// Takes the last sweep and reads the channel the result names; with no sweeps, Signal and
		/// ROI keep their old values.
		/// </summary>
		private void UpdateResults(ROIResult result)
		{
			if (result.Sweeps.Count > 0)
			{
				var sweep = result.Sweeps[result.Sweeps.Count - 1];
				Signal = sweep.Channels[result.Channel].Values;
				UpdateRoi();
			}
		}

		/// <summary>
		/// Reloads all settings and the latest sweep from the result; without a result, only the
		/// signal and ROI plots are cleared.
		/// </summary>
		protected override void DoFocus()
		{
			if (TryCast(out ROIResult result))
			{
				SampleRate = Current.SampleRate;
				Toffset = GetTimeOffset();

				T1 = result.Region.T1;
				T2 = result.Region.T2;
				Threshold = result.Region.Threshold;
				Intensity = Current.Intensity;

				UpdateResults(result);
				UpdateROIDescription(result);
				UpdateAnalysisDescription(result);
				ThresholdRatio = Current.CurrentThresholdRatio;
			}
			else
			{
				Signal = null;
				ROI = null;
			}			
		}

		/// <summary>
		/// Sets up settings and descriptions but loads no signal; this is the only place
		/// MaximalIntensity is set.
		/// </summary>
		protected override void OnStarted()
		{
			if (TryCast(out ROIResult result))
			{
				SampleRate = Current.SampleRate;
				Toffset = GetTimeOffset();
				sweepNumber = 0;

				T1 = result.Region.T1;
				T2 = result.Region.T2;
				Threshold = result.Region.Threshold;
				ThresholdRatio = Current.CurrentThresholdRatio;
				Intensity = Current.Intensity;
				MaximalIntensity = Current.MaximalIntensity;

				UpdateROIDescription(result);
				UpdateAnalysisDescription(result);
			}
		}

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
			
		}
	}
}
