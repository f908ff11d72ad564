/*
 * Common contract for adaptive procedures. Setup resets the state and returns the first intensity,
 * Iterate takes the response to the current Intensity and returns the next one, and Completed,
 * Failed, Estimate and PDF report the outcome.
 */
using System.Xml.Serialization;

namespace LabBench.Psychophysics
{
	public abstract class EstimationMethod
	{
		[XmlIgnore]
		public double Intensity { get; protected set; } = 0.0d;

		[XmlIgnore]
		public virtual bool Completed { get; protected set; } = false;

		[XmlIgnore]
		public virtual bool Failed { get; protected set; } = false;

		public abstract double Setup();

		public abstract double Setup(Distribution pdf);

		public abstract double Iterate(bool response);

		[XmlIgnore]
		public abstract PsychometricFunction Estimate { get; }

		[XmlIgnore]
		public abstract Distribution PDF { get; }
	}
}
