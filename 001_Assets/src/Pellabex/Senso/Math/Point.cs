using System;

namespace Pellabex.Senso.Math
{
	/// <summary>
	/// A position or a vector in the game world (X/Z is the ground plane, Y is the height).
	/// A value type: copies are independent, so callers can adjust a copy (e.g. position.Y) without touching the source.
	/// Angles are in degrees on the XZ plane, 0 along +X, growing towards +Z.
	/// </summary>
	[Serializable]
	public struct Point
	{
		public float X;
		public float Y;
		public float Z;

		public Point(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Horizontal vector of the given length pointing at the given angle (degrees)
		/// </summary>
		public Point(float module, float angle)
		{
			// Degrees to radians. Module 2, angle 90 gives (0, 0, 2).
			double radians = angle * System.Math.PI / 180.0;
			X = (float)(module * System.Math.Cos(radians));
			Y = 0f;
			Z = (float)(module * System.Math.Sin(radians));
		}

		/// <summary>
		/// Heading of the vector on the XZ plane, in degrees (-180..180)
		/// </summary>
		public float Angle()
		{
			// Atan2 returns -180..180; the zero vector gives 0.
			return (float)(System.Math.Atan2(Z, X) * 180.0 / System.Math.PI);
		}

		/// <summary>
		/// Returns this vector turned around the Y axis by the given angle (degrees)
		/// </summary>
		public Point RotateY(float angle)
		{
			double radians = angle * System.Math.PI / 180.0;
			float cos = (float)System.Math.Cos(radians);
			float sin = (float)System.Math.Sin(radians);
			// Turns towards +Z like Angle: (1, 0, 0) turned by 90 gives (0, 0, 1). Y is kept.
			return new Point(X * cos - Z * sin, Y, X * sin + Z * cos);
		}

		/// <summary>
		/// Length on the ground plane only; Y is ignored.
		/// </summary>
		public static float ModuleXZ(Point point)
		{
			return (float)System.Math.Sqrt(point.X * point.X + point.Z * point.Z);
		}

		/// <summary>
		/// Horizontal distance; height differences are ignored.
		/// </summary>
		public static float DistanceXZ(Point a, Point b)
		{
			float dx = a.X - b.X;
			float dz = a.Z - b.Z;
			return (float)System.Math.Sqrt(dx * dx + dz * dz);
		}

		public static Point operator +(Point a, Point b)
		{
			return new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Point operator -(Point a, Point b)
		{
			return new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Point operator -(Point a)
		{
			return new Point(-a.X, -a.Y, -a.Z);
		}

		public static Point operator *(Point a, float factor)
		{
			return new Point(a.X * factor, a.Y * factor, a.Z * factor);
		}

		public static Point operator *(float factor, Point a)
		{
			return new Point(a.X * factor, a.Y * factor, a.Z * factor);
		}

		public override string ToString()
		{
			// Numbers use the current culture's format.
			return string.Format("({0}, {1}, {2})", X, Y, Z);
		}
	}
}
