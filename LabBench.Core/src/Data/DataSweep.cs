using LabBench.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Data
{
	/// <summary>
	/// Each double occupies 8 bytes in BitConverter's machine byte order. Element n starts at
	/// offset 8*n.
	/// </summary>
	public static class DataMethods
	{
		/// <summary>
		/// Method used to get bytes from an array of doubles
		/// </summary>
		/// <param name="x">An array of doubles to convert</param>
		/// <returns>Byte array</returns>
		public static byte[] GetBytes(this double[] x)
		{
			// Create storage
			byte[] b = new byte[8 * x.Length];

			// Put double bytes at their place
			int i = 0;
			for (int n = 0; n < x.Length; n++)
			{
				BitConverter.GetBytes(x[n]).CopyTo(b, i);
				i += 8;
			}

			return b;
		}

		/// <summary>
		/// Method used to get bytes from a list of doubles
		/// </summary>
		/// <param name="x">List of double values</param>
		/// <returns>Corresponding byte array</returns>
		public static byte[] GetBytes(this List<double> x)
		{
			// Create storage
			byte[] b = new byte[8 * x.Count];

			// Put double bytes at their place
			int i = 0;
			for (int n = 0; n < x.Count; n++)
			{
				BitConverter.GetBytes(x[n]).CopyTo(b, i);
				i += 8;
			}

			return b;
		}

		/// <summary>
		/// Method used to get doubles from a byte array
		/// </summary>
		/// <param name="x">The byte array</param>
		/// <returns>The corresponding array of doubles</returns>
		/// <exception cref="ArgumentException">Thrown if x is not divisible with 8 bytes</exception>
		public static double[] GetDoubles(this byte[] x)
		{
			// 24 bytes give 3 doubles. An empty array gives an empty result.
			if (x.Length % 8 != 0) throw new ArgumentException("x is not divisable with the size of a double");
			double[] d = new double[x.Length / 8];
			int i = 0;

			for (int n = 0; n < d.Length; n++)
			{
				d[n] = BitConverter.ToDouble(x, i);
				i += 8;
			}

			return d;
		}

		/// <summary>
		/// Method used to create byte 'image' of double array representing a matrix
		/// </summary>
		/// <param name="x">The double array containing the matrix 'rows'</param>
		/// <returns>Byte representation of the matrix in row-major arrangement</returns>
		public static byte[] GetBytes(this double[,] x)
		{
			// Create storage
			byte[] data = new byte[8 * x.GetLength(0) * x.GetLength(1)];

			// Put double bytes at their place
			int i = 0;
			// Row-major layout: element [n,m] sits at offset 8*(n*M + m). In a 2x3 matrix, [1,2]
			// is at byte 40.
			for (int n = 0; n < x.GetLength(0); n++)
			{
				for (int m = 0; m < x.GetLength(1); m++)
				{
					BitConverter.GetBytes(x[n, m]).CopyTo(data, i);
					i += 8;
				}
			}

			return data;
		}

		/// <summary>
		/// Method used to convert a raw byte array representing a array of doubles in row-major arrangements to a two dimensional array
		/// </summary>
		/// <param name="x">Byte arrays image of double array whhere N rows are arranged sequentially left-to-right</param>
		/// <param name="N">The number of rows in the input</param>
		/// <param name="M">The number of columns in the input</param>
		/// <returns>Double array organized in N x M rectangular array</returns>
		/// <exception cref="ArgumentException">Thrown if the size of (N * M) * 8 bytes does not match the size of x or if x does
		/// not divided with 8 bytes</exception>
		public static double[,] GetDoubles(this byte[] x, int N, int M)
		{
			if (x.Length % 8 != 0) throw new ArgumentException("x is not divisable with the size of a double");
			// Both dimensions are needed because a 48-byte image could be 2x3, 3x2, 1x6 and so on.
			if ((x.Length/8) != (N * M)) throw new ArgumentException("x does not contain the data for matrix of size N x M");
			double[,] d = new double[N, M];
			int i = 0;

			for (int n = 0; n < N; n++)
			{
				for (int m = 0; m < M; m++)
				{
					d[n, m] = BitConverter.ToDouble(x, i);
					i += 8;
				}
			}

			return d;
		}
	}

	/// <summary>
	/// Class for double matrix
	/// </summary>
	[XmlRoot("matrix")]
	public class DataMatrix
	{
		// Number of rows
		[XmlIgnore]
		public int N
		{
			get
			{
				// Value must not be null for N, M, GetRow or ToString.
				return Value.GetLength(0);
			}
		}

		// Number of columns
		[XmlIgnore]
		public int M
		{
			get
			{
				return Value.GetLength(1);
			}
		}

		// Name of the matrix
		[XmlAttribute("name")]
		public string Name { get; set; }

		// Serialization of matrix
		[XmlAttribute("v")]
		public string Raw
		{
			// Layout is rows (Int32 at 0), columns (Int32 at 4), then row-major doubles, base64
			// encoded. A 2x3 matrix is 8 + 48 = 56 bytes, which encodes to 76 characters.
			get
			{
				// Size of header
				byte[] header = new byte[8];

				if (Value != null)
				{
					// Convert the value to bytes
					byte[] data = Value.GetBytes();

					// Create storage for matrix
					header = new byte[8 + data.Length];

					// Convert dimensions to bytes
					BitConverter.GetBytes(Value.GetLength(0)).CopyTo(header, 0);
					BitConverter.GetBytes(Value.GetLength(1)).CopyTo(header, 4);

					// Copy the data
					data.CopyTo(header, 8);
				}
				else
				{
					// Convert dimensions to bytes
					BitConverter.GetBytes(0).CopyTo(header, 0);
					// A null Value is written as a 0x0 header, so it reads back as an empty
					// matrix, not null.
					BitConverter.GetBytes(0).CopyTo(header, 4);
				}
				
				// Return as string
				return Convert.ToBase64String(header);
			}

			set
			{
				// Convert to byte array
				byte[] x = Convert.FromBase64String(value);

				// Get dimension from header
				if (x.Length < 8) throw new ArgumentException(String.Format("Raw data does not contain size information [ length: {0}", x.Length));
				int N = BitConverter.ToInt32(x, 0);
				int M = BitConverter.ToInt32(x, 4);

				// Verify that there is enough elements
				var le = (x.Length - 8) / 8;
				if ((N * M) != le) throw new ArgumentException(String.Format(" maxtrix size [ {0} x {1} ] does not match the number of elements [ {2} ] in the matrix", N, M, le));

				// Extract the image
				var bytes = new ArraySegment<byte>(x, 8, x.Length - 8).ToArray();

				// Regenerate the matrix
				Value = bytes.GetDoubles(N, M);
			}
		}

		// Value (raw matrix)
		[XmlIgnore]
		public double[,] Value { get; set; }

		// matrix access of doubles
		[XmlIgnore]
		public double this[int n, int m]
		{
			get
			{
				return Value[n, m];
			}

			set
			{
				Value[n, m] = value;
			}
		}

		/// <summary>
		/// Method used to pick a row from the matrix
		/// </summary>
		/// <param name="n">Row number</param>
		/// <returns>An array of double containing data</returns>
		public double[] GetRow(int n)
		{
			// Returns a copy, so changes to the array do not reach the matrix.
			return
				Enumerable.Range(0, M)
				.Select(m => Value[n, m])
				.ToArray();
		}

		/// <summary>
		/// Construct an empty matrix
		/// </summary>
		public DataMatrix()
		{
			// Starts as 0x0 so N, M, Raw and ToString work on a fresh instance.
			Value = new double[0, 0];
		}

		// To string for human frindlyness
		public override string ToString()
		{
			var s = new System.Text.StringBuilder();

			for (int n = 0; n < N; n++)
			{
				for (int m = 0; m < M; m++)
				{
					// Uses the current culture, so decimal separators follow the machine settings.
					s.Append(String.Format("{0} ", this[n, m]));
				}
				s.AppendLine();
			}

			return s.ToString();
		}

		/// <summary>
		/// Create data matrix out of a list of vectors
		/// </summary>
		/// <param name="channels">List of channels (Vectors of doubles)</param>
		/// <returns>A data matrix where each channel exists in one row</returns>
		/// <exception cref="ArgumentNullException">Thrown if channels is null</exception>
		/// <exception cref="ArgumentException">Thrown if channels have different lengths, or if channels does not contain elements</exception>
		public static DataMatrix Create(List<DataVector> channels)
		{
			if (channels == null) throw new ArgumentNullException("channels");
			if (channels.Count == 0) throw new ArgumentException(" channels has zero length");
			if (!IsChannelsIdentical(channels)) throw new ArgumentException(" channels does not contain channels of identical length");

			// Each channel becomes one row, and its samples become the columns.
			int length = channels[0].Length;
			var matrix = new DataMatrix()
			{
				Value = new double[channels.Count, length]
			};

			for (int n = 0; n < channels.Count; n++)
			{
				for (int m = 0; m < length; m++)
				{
					matrix.Value[n, m] = channels[n][m];
				}
			}

			return matrix;
		}

		/// <summary>
		/// Method used to determine if a list of channels have identical lengths
		/// </summary>
		/// <param name="channels">List of channels</param>
		/// <returns>True if all channels have identical lengths, including no channels - false otherwise</returns>
		private static bool IsChannelsIdentical(List<DataVector> channels)
		{
			var result = true;
			// An empty list counts as identical. Create rejects it before this check.
			if (channels.Count > 0)
			{
				var length = channels[0].Length;
				for (int n = 1; n < channels.Count; n++)
				{
					result &= (channels[n].Length == length);
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Class for containing data sweeps
	/// </summary>
	[XmlRoot("data-sweep")]
	public class DataSweep 
	{
		/// <summary>
		/// Create a data sweep from an object implementing the ISweepSampler interface
		/// </summary>
		/// <param name="sampler">The sampler implementing the interface</param>
		/// <returns>A DataSweep object with data that are viable to access from Linq</returns>
		public static DataSweep Create(ISweepSampler sampler)
		{
			DataSweep result = new DataSweep();

			// One channel is created per element of sampler.Sweep, in the same order.
			foreach(var c in sampler.Sweep)
			{
				DataVector channel = new DataVector
				{
					Values = c
				};

				result.Channels.Add(channel);
			}

			return result;
		}

		// Setup data sweeps
		[XmlElement("channel")]
		public List<DataVector> Channels { get; } = new List<DataVector>();
    }
}
