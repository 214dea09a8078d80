using System;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Math
{
	/// <summary>
	/// Vertical cylinder standing on Position (its base), used as entity collider.
	/// </summary>
	[Serializable]
	public struct Cylinder
	{
		public Point Position;
		public float Radius;
		public float Height;

		public Cylinder(Point position, float radius, float height)
		{
			Position = position;
			Radius = radius;
			Height = height;
		}

		/// <summary>
		/// Lower end (Y)
		/// </summary>
		public float Back
		{
			get { return Position.Y; }
		}

		/// <summary>
		/// Upper end (Y)
		/// </summary>
		public float Front
		{
			get { return Position.Y + Height; }
		}

		public Box Bounds()
		{
			// Box takes left, top, right, bottom, front, back, so Top is Z + Radius and Bottom is
			// Z - Radius.
			return new Box(Position.X - Radius, Position.Z + Radius, Position.X + Radius, Position.Z - Radius, Front, Back);
		}

		/// <summary>
		/// Random point of the cylinder's base disc, evenly spread over its area
		/// </summary>
		public Point GetRandomInnerPoint()
		{
			// The square root spreads points evenly over the disc area; a plain random distance
			// would crowd them near the centre.
			float distance = Radius * (float)System.Math.Sqrt(RandomUtils.GetRandom());
			// The offset has Y = 0, so the point stays at the base height.
			return Position + new Point(distance, RandomUtils.GetRandom(0f, 360f));
		}
	}
}
