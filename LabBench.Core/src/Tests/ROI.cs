/*
 * Holds a region-of-interest setup read from XML attributes and scores a sampled signal against
 * it. Analyze has StimulationResponse turn T1 and T2 plus the offset into sample indices, then
 * copies those samples with times that step from T1. If detrending is on, it subtracts a straight
 * line fitted through the start and end windows. CalculateResponse then scores the detrended
 * samples, and the score is compared with Threshold. GetData exports the same setup as named
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using LabBench.Interface;
using LabBench.Export;

namespace LabBench.Core.Tests
{
	/// <summary>
	/// A region of interest in a recorded signal, used to calculate a response value.
	/// </summary>
	[XmlRoot("roi")]
	public class ROI
	{
		[XmlAttribute("type")]
		public RegionType ResponseType { get; set; }

		[XmlAttribute("response-calculation")]
		public ResponseCalculation Calculation { get; set; }

		[XmlAttribute("t1")]
		public double T1 { get; set; }

		[XmlAttribute("t2")]
		public double T2 { get; set; }

		[XmlAttribute("threshold")]
		public double Threshold { get; set; }

		[XmlAttribute("detrend-enabled")]
		public bool DetrendEnabled { get; set; }

		[XmlAttribute("detrend-window")]
		public double DetrendWindow { get; set; }

		public DataObject GetData()
		{
			var items = new List<DataObject>
			{
				new DataString("Type", ResponseType.ToString()),
				new DataString("Calculation", Calculation.ToString()),
				new DataNumber("T1", T1),
				new DataNumber("T2", T2),
				new DataNumber("Threshold", Threshold),
				new DataBoolean("DetrendEnabled", DetrendEnabled),
				new DataNumber("DetrendWindow", DetrendWindow)
			};
			return new DataStruct("roi", items);
		}

		/// <summary>
		/// Extracts the region from the signal and calculates the response.
		/// </summary>
		/// <param name="signal">the recorded signal</param>
		/// <param name="Fs">sampling frequency in Hz</param>
		/// <param name="Toffset">time offset in ms</param>
		public StimulationResponse Analyze(double[] signal, double Fs, double Toffset = 0)
		{
			var response = new StimulationResponse(signal.Length, Fs, T1, T2, Toffset);
			double time = T1;
			// Milliseconds per sample, for example 1 ms at 1000 Hz or 0.5 ms at 2000 Hz.
			double step = 1.0 / (Fs / 1000.0);

			for (int n = response.N1; n <= response.N2; n++)
			{
				response.Data.Add(new StimulationResponse.DataPoint
				{
					Time = time,
					Value = signal[n],
					DetrendedValue = signal[n]
				});
				time += step;
			}

			if (DetrendEnabled)
			{
				var times = response.Time;
				var values = response.Signal;
				int count = times.Length;
				// Window length in samples, for example Fs 1000 and DetrendWindow 5 ms gives 5,
				// raised to at least 1.
				int window = (int)Math.Ceiling(Fs * DetrendWindow / 1000.0);
				window = window < 1 ? 1 : window;

				double startValue = values.Take(window).ToArray().Mean();
				// The end window holds the last window samples, up to the final point.
				double endValue = values.Skip(count - window).Take(window).ToArray().Mean();
				double startTime = times.Take(window).ToArray().Mean();
				double endTime = times.Skip(count - window).Take(window).ToArray().Mean();

				// The line passes through the (mean time, mean value) points of the two windows,
				// and the intercept makes it meet the end point exactly.
				double slope = (endValue - startValue) / (endTime - startTime);
				double intercept = endValue - slope * endTime;

				foreach (var point in response.Data)
				{
					point.DetrendedValue = point.Value - (slope * point.Time + intercept);
				}
				response.Detrended = true;
			}

			response.Value = CalculateResponse(response);
			// A score equal to Threshold is not active.
			response.Active = response.Value > Threshold;
			return response;
		}

		private double CalculateResponse(StimulationResponse response)
		{
			double value = 0;
			var signal = response.DetrendedSignal;

			// Fewer than two points, or a calculation not handled below, leaves the score at 0.
			if (signal.Length > 1)
			{
				switch (Calculation)
				{
					case ResponseCalculation.PeakToPeak:
						value = signal.Max() - signal.Min();
						break;
					case ResponseCalculation.PositivePeak:
						value = Math.Abs(signal.Max());
						break;
					case ResponseCalculation.NegativePeak:
						value = Math.Abs(signal.Min());
						break;
					case ResponseCalculation.Area:
						// Mean absolute value times the region length, for example values 1, -1,
						// 1, -1 with T1 0 and T2 4 give 4 × (4 / 4) = 4.
						value = signal.Sum(p => Math.Abs(p)) * ((response.T2 - response.T1) / signal.Length);
						break;
				}
			}

			return value;
		}
	}
}
