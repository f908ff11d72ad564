/*
 * Limiter that admits every intensity and returns each chosen intensity unchanged.
 */
using System.Xml.Serialization;

namespace LabBench.Psychophysics.Estimation.Psi
{
	public class NullLimiter : StimulusLimiter
	{
		public override bool IsIncluded(double x)
		{
			return true;
		}

		public override double Update(double x)
		{
			return x;
		}
	}
}
