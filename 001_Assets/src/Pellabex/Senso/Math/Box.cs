using System;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Math
{
	/// <summary>
	/// Axis-aligned box: Left/Right bound X, Bottom/Top bound Z, Back/Front bound Y (Back is the lower face).
	/// </summary>
	[Serializable]
	public struct Box
	{
		public float Left;
		public float Right;
		public float Top;
		public float Bottom;
		public float Front;
		public float Back;

		/// <summary>
		/// Parameters are ordered left, top, right, bottom, front, back, not in field order.
		/// </summary>
		public Box(float left, float top, float right, float bottom, float front, float back)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
			Front = front;
			Back = back;
		}

		/// <summary>
		/// Box centred on the position with the given size
		/// </summary>
		public Box(Point position, Point size)
		{
			// Position (2, 0, 4), size (2, 1, 6) gives Left 1, Right 3, Bottom 1, Top 7, Back
			// -0.5, Front 0.5.
			Left = position.X - size.X / 2f;
			Right = position.X + size.X / 2f;
			Bottom = position.Z - size.Z / 2f;
			Top = position.Z + size.Z / 2f;
			Back = position.Y - size.Y / 2f;
			Front = position.Y + size.Y / 2f;
		}

		/// <summary>
		/// Centre of the box; setting it moves the box
		/// </summary>
		public Point Position
		{
			get { return new Point((Left + Right) / 2f, (Back + Front) / 2f, (Bottom + Top) / 2f); }
			set
			{
				// The delta is taken from the current centre before any face moves.
				Point delta = value - Position;
				Left += delta.X;
				Right += delta.X;
				Back += delta.Y;
				Front += delta.Y;
				Bottom += delta.Z;
				Top += delta.Z;
			}
		}

		public Point Size
		{
			get { return new Point(Right - Left, Front - Back, Top - Bottom); }
		}

		/// <summary>
		/// Enlarges the box by the size of a body standing on a point (a collider stands on its base): half its width and
		/// depth on each side, its whole height below, so the point enters the box exactly when the body overlaps it
		/// </summary>
		public void Grow(Point size)
		{
			Left -= size.X / 2f;
			Right += size.X / 2f;
			// Only Back moves by the whole height: box Back 0, Front 2 and a body 1.5 high give
			// Back -1.5, Front still 2.
			Back -= size.Y;
			Bottom -= size.Z / 2f;
			Top += size.Z / 2f;
		}

		public bool ContainsPoint(Point point)
		{
			// Comparisons are strict: points on a face are outside, and a box of zero size
			// contains nothing.
			return point.X > Left && point.X < Right
				&& point.Z > Bottom && point.Z < Top
				&& point.Y > Back && point.Y < Front;
		}

		/// <summary>
		/// Random point of the box's ground area, at the box's middle height
		/// </summary>
		public Point GetRandomInnerPoint()
		{
			return new Point(RandomUtils.GetRandom(Left, Right), (Back + Front) / 2f, RandomUtils.GetRandom(Bottom, Top));
		}
	}
}
