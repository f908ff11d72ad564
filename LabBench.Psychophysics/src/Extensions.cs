/*
 * Converts double arrays to and from ';'-separated strings, using the current culture unless one
 * is given. A null or empty input gives an empty result in either direction.
 */
using System;
using System.Globalization;
using System.Text;

namespace LabBench.Psychophysics
{
	public static class Extensions
	{
		public static double[] ParseDouble(this string self, CultureInfo info = null)
		{
			double[] retValue = new double[ 0 ];
			info = info ?? CultureInfo.CurrentCulture;
			if(!string.IsNullOrEmpty(self))
			{
				string[] substrings = self.Split(';');
				retValue = new double[ substrings.Length ];
				for (int i = 0; i < substrings.Length; i++)
					retValue[ i ] = double.Parse(substrings[ i ], info);
			}
			return retValue;
		}

		public static string EncodeDouble(this double[] self, CultureInfo info = null)
		{
			StringBuilder builder = new StringBuilder();
			info = info ?? CultureInfo.CurrentCulture;
			if (self != null)
			{
				if (self.Length > 0)
				{
					for (int i = 0; i < self.Length - 1; i++)
						builder.AppendFormat(info, "{0};", self[ i ]);
					builder.AppendFormat(info, "{0}", self[ self.Length - 1 ]);
				}
			}
			return builder.ToString();
		}
	}
}
