/*
 * Draws a rate from a shared Random as Minimum plus a uniform fraction of the span, truncated to
 * int, so Min 10 and Max 20 give 10 to 19.
 */
using System;
using System.Xml.Serialization;


namespace LabBench.Core
{
	public class UniformlyDistributedRateParameter : RateParameter
	{
		private static readonly Random rnd = new Random();
		
		[XmlAttribute("min")]
		public double Minimum { get; set; }
		[XmlAttribute("max")]
		public double Maximum { get; set; }
		
		public override int GetValue()
		{
			return (int)((Maximum - Minimum) * rnd.NextDouble() + Minimum);
		}
	}
}
