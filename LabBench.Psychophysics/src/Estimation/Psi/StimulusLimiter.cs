/*
 * Base for filters that restrict the intensities PsiMethod may choose, and that observe each
 * chosen intensity.
 */
using System.Xml.Serialization;

namespace LabBench.Psychophysics.Estimation.Psi
{
	public abstract class StimulusLimiter
	{
		[XmlIgnore]
		internal double[] Intensities { get; set; }

		public abstract bool IsIncluded(double x);

		public abstract double Update(double x);
	}
}
