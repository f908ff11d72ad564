using System.Collections.Generic;

namespace LabBench.Core.Data
{
	/// <summary>
	/// Enumerates every index tuple of a mixed-radix counter. Factors {2,3} give 2*3 = 6 tuples.
	/// </summary>
	public class Combination
	{
		private readonly int[] _factors;
		private List<int[]> combinations;

		private Combination(int[] factors)
		{
			_factors = factors;
		}

		private void Loop(int[] current, int level)
		{
			// Iterate over the remaining elements
			for (int i = 0; i < _factors[level]; i++)
			{
				// Set the selected element
				current[level] = i;

				// If not at the end - iterate
				if (level + 1 < _factors.Length)
				{
					// Depth-first order with the last index varying fastest:
					// [0,0],[0,1],[0,2],[1,0],... Each stored tuple is a separate clone.
					Loop((int[])current.Clone(), level + 1);
				}
				else
				{
					// Otherwise create set of values
					combinations.Add((int[])current.Clone());
				}
			}
		}

		private List<int[]> Generate()
		{
			// Create the list
			combinations = new List<int[]>();

			// Create the working container array (prefilled with zeros)
			int[] current = new int[_factors.Length];

			// Perform a depth-first search
			Loop(current, 0);

			// Return the list
			return combinations;
		}

		/// <summary>
		/// factors needs at least one element. A zero factor yields an empty list.
		/// </summary>
		public static List<int[]> Generate(int[] factors)
		{
			return new Combination(factors).Generate();
		}

		public static T[,] ToMatrix<T>(List<T[]> x)
		{
			// x must be non-empty, and every row needs at least x[0].Length elements.
			int M = x[0].Length;
			T[,] Y = new T[x.Count, x[0].Length];

			for (int n = 0; n < x.Count; n++)
			{
				for (int m = 0; m < M; m++)
				{
					Y[n, m] = x[n][m];
				}
			}

			return Y;
		}
	}
}
