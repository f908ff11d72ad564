/*
 * Admits only intensities up to Limit. After each trial, Update raises Limit to the chosen
 * intensity plus Range times the span of Intensities and never lowers it. For example, with
 * intensities 0 to 10, Range 0.2 and x = 3, the limit becomes 5.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Psychophysics.Estimation.Psi
{
	[XmlRoot("range-limiter")]
	public class RangeLimiter : StimulusLimiter
	{
		[XmlAttribute("range")]
		public double Range { get; set; }

		[XmlAttribute("initial-limit")]
		public double Limit { get; set; }

		public override bool IsIncluded(double x)
		{
			return x <= Limit;
		}

		private double CalculateLimit(double x)
		{
			double s = this.Intensities.Max() - this.Intensities.Min();
			return x + s * Range;
		}

		public override double Update(double x)
		{
			double newLimit = CalculateLimit(x);
			if (newLimit > this.Limit)
				this.Limit = newLimit;
			return x;
		}
	}
}
