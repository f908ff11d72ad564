using System;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Data
{
	/// <summary>
	/// Enumeration of point status
	/// </summary>
	public enum PointStatus
	{
		INACTIVE,
		ACTIVE,
		UNKNOWN
	}

	/// <summary>
	/// Class used to constant values
	/// </summary>
	public class Point :IEquatable<Point>
	{
		/// <summary>
		/// X-value
		/// </summary>
		public double X { get; }

		/// <summary>
		/// Y-value
		/// </summary>
		public double Y { get; }

		/// <summary>
		/// Status of the point
		/// </summary>
		public PointStatus Status { get; }

		//Hash code to reference point by hash - taken once from the coordinates and status, since we
		// can not modify status of an existing point (and thus change its hash, since it is immutable)
		private readonly int _hashCode;

		/// <summary>
		/// Construct a new point
		/// </summary>
		/// <param name="x">X-value</param>
		/// <param name="y">Y-value</param>
		/// <param name="status">Point status</param>
		public Point(double x, double y, PointStatus status)
		{
			X = x;
			Y = y;
			Status = status;
			_hashCode = Tuple.Create(x, y, status).GetHashCode();
		}

		/// <summary>
		/// Method used to determine equality (otherwise inherited from object class via IEqulatable interface)
		/// </summary>
		/// <param name="other">Another point</param>
		/// <returns>True if the two points are identical in all respects, false otherwise</returns>
		public bool Equals(Point other)
		{
			// Uses exact double comparison, so a point with a NaN coordinate is never equal
			// through this overload.
			return other != null &&
				X == other.X &&
				Y == other.Y &&
				Status == other.Status;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			// An instance is equal to itself here even with NaN coordinates, before the field
			// comparison runs.
			if (obj == this) return true;
			// Exact type check: an instance of a derived type never equals a base Point.
			if (obj.GetType() != this.GetType()) return false;

			return Equals(obj as Point);
		}

		public override string ToString()
		{
			// Formats with the current culture.
			return string.Format("({0}, {1})", X, Y);
		}

		public override int GetHashCode()
		{
			return _hashCode;
		}
	}
}
