/*
 * Holds the samples cut from a region and the score computed for them. The constructor maps
 * millisecond bounds to sample indices. The array properties each project Data into a new array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Tests
{
	/// <summary>
	/// The response found within a region of interest of a recorded signal.
	/// </summary>
	[XmlRoot("response")]
	public class StimulationResponse
	{
		public class DataPoint
		{
			[XmlAttribute("t")]
			public double Time { get; set; }

			[XmlAttribute("dv")]
			public double Value { get; set; }

			[XmlAttribute("v")]
			public double DetrendedValue { get; set; }
		}

		public StimulationResponse()
		{
		}

		public StimulationResponse(int N, double Fs, double T1, double T2, double Toffset = 0)
		{
			this.T1 = T1;
			this.T2 = T2;
			// Example: Fs 1000, T1 10 and no offset give (int)11.0 = 11. T2 20 gives N2 20,
			// clamped to N - 1.
			N1 = (int)(Fs / 1000.0 * (T1 + Toffset) + 1.0);
			N1 = N1 < 0 ? 0 : N1;
			N2 = (int)(Fs / 1000.0 * (T2 + Toffset));
			N2 = N2 > N - 1 ? N - 1 : N2;
		}

		[XmlIgnore]
		public double[] Time
		{
			// Each read builds a fresh array, so changing it leaves Data untouched.
			get { return Data.Select(p => p.Time).ToArray(); }
		}

		[XmlIgnore]
		public double[] DetrendedSignal
		{
			get { return Data.Select(p => p.DetrendedValue).ToArray(); }
		}

		[XmlIgnore]
		public double[] Signal
		{
			get { return Data.Select(p => p.Value).ToArray(); }
		}

		[XmlAttribute("value")]
		public double Value { get; set; }

		[XmlAttribute("active")]
		public bool Active { get; set; }

		[XmlAttribute("detrended")]
		public bool Detrended { get; set; }

		[XmlAttribute("t1")]
		public double T1 { get; set; }

		[XmlAttribute("t2")]
		public double T2 { get; set; }

		[XmlAttribute("n1")]
		public int N1 { get; set; }

		[XmlAttribute("n2")]
		public int N2 { get; set; }

		[XmlElement("p")]
		public List<DataPoint> Data { get; } = new List<DataPoint>();
	}
}
