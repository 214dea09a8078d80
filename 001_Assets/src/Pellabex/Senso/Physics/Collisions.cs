/*
 * Provides collision tests for cylinders against cylinders, either at rest or swept from a
 * previous position, and for cylinders or point segments against a box with axis-aligned faces.
 * Box tests reduce to SegmentBoxCollision, which reports the first face crossed on the way from
 * Start to End as a side plus a fraction along the segment. Cylinder distances are measured in the
 * X/Z plane only, and overlap along the other axis is checked separately through Back and Front.
 */
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Physics
{
	/// <summary>
	/// Result of SegmentBoxCollision: Side names the face hit and SegmentPosition is the fraction
	/// 0..1 along the segment, with 2 meaning no hit. TileX, TileZ and Box are not filled in by
	/// SegmentBoxCollision.
	/// </summary>
	public struct CollisionPoint
	{
		public int TileX;
		public int TileZ;
		public CollisionSide Side;
		public float SegmentPosition;
		public Box Box;

		public CollisionPoint(CollisionSide side, float segmentPosition, int tileX, int tileZ, Box box)
		{
			Side = side;
            SegmentPosition = segmentPosition;
			TileX = tileX;
			TileZ = tileZ;
			Box = box;
		}
	}

    /// <summary>
    /// Holds one flag per side plus Inside. Any is true when at least one flag is set, and Reset
    /// clears all of them so the object can be reused.
    /// </summary>
    public class CollisionResult
    {
		public bool Left;
		public bool Right;
        public bool Top;
        public bool Bottom;
		public bool Front;
		public bool Back;
		public bool Inside;

        public CollisionResult()
        {
            
        }

        public bool Any
        {
            get
            {
                return Left || Right || Top || Bottom || Front || Back || Inside;
            }
        }

        public void Reset()
        {
            Left = false;
            Right = false;
            Top = false;
            Bottom = false;
            Front = false;
            Back = false;
            Inside = false;
        }
    }

	public class Collisions
	{
		/// <summary>
		/// Works in the X/Z plane only and ignores Y. It projects pt onto the line through p1 and
		/// p2, clamps the parameter t to the segment, and measures the distance to that point. For
		/// example, pt (1,_,1), p1 (0,_,0) and p2 (2,_,0) give t = 2/4 = 0.5, closest point (1,0)
		/// and distance 1.
		/// </summary>
		static float DistanceToSegment(Point pt, Point p1, Point p2)
        {
			float dx = p2.X - p1.X;
            float dy = p2.Z - p1.Z;
            if ((dx == 0) && (dy == 0))
            {
                // It's a point not a line segment.
                dx = pt.X - p1.X;
                dy = pt.Z - p1.Z;				
				return (float) System.Math.Sqrt(dx * dx + dy * dy);
            }

            // Calculate the t that minimizes the distance.
            float t = ((pt.X - p1.X) * dx + (pt.Z - p1.Z) * dy) / (dx * dx + dy * dy);

            // See if this represents one of the segment's
            // end points or a point in the middle.
            if (t < 0)
            {
                dx = pt.X - p1.X;
                dy = pt.Z - p1.Z;
            }
            else if (t > 1)
            {
                dx = pt.X - p2.X;
                dy = pt.Z - p2.Z;
            }
            else
            {
                Point closest = new Point(p1.X + t * dx, 0, p1.Z + t * dy);
                dx = pt.X - closest.X;
                dy = pt.Z - closest.Z;
            }
            return (float)System.Math.Sqrt(dx * dx + dy * dy);
        
		}
		
		/// <summary>
		/// Swept test: B counts as hit if its centre lies closer than the summed radii to the path
		/// A took from lastA to its current position, so contact anywhere along the step counts.
		/// Ranges whose Back..Front do not overlap are rejected first, and exact touching is not a
		/// hit.
		/// </summary>
		public static bool BulletCylinderVsCylinder(Point lastA, Cylinder A, Cylinder B)
		{
			if(A.Back > B.Front || B.Back > A.Front)
				return false;

			return DistanceToSegment(B.Position, lastA, A.Position) < A.Radius + B.Radius;
		}

		/// <summary>
		/// Applies the same Back/Front range check, then compares the X/Z centre distance at the
		/// current positions only with the summed radii.
		/// </summary>
		public static bool CylinderVsCylinder(Cylinder A, Cylinder B)
		{
			if(A.Back > B.Front || B.Back > A.Front)
				return false;

			return Point.DistanceXZ(A.Position, B.Position) < A.Radius + B.Radius; 		
		}

		/// <summary>
		/// Grows B by the size of A's bounds so that A's motion can be tested as a point moving
		/// along the segment from lastA to A's centre.
		/// </summary>
		public static CollisionPoint CylinderVsBox(Point lastA, Cylinder A, Box B)
		{
			B.Grow(A.Bounds().Size);
			return SegmentBoxCollision(lastA, A.Position, B);
		}

		/// <summary>
		/// A Start inside B returns Inside at position 0. Otherwise X is tested against Left/Right,
		/// Y against Back/Front and Z against Bottom/Top. For each axis the segment moves along,
		/// only the face it can enter is intersected, and the hit with the smallest k in 0..1 wins;
		/// an axis with zero movement is skipped, which avoids dividing by zero. For example, Start
		/// (0,0,0), End (4,0,0), Left 2, Right 3 and other faces at ±1 give Y and Z intercepts of
		/// 0, k = 2/4 = 0.5, and Side Left at 0.5.
		/// </summary>
		public static CollisionPoint SegmentBoxCollision(Point Start, Point End, Box B)
		{
			// 2 is above any accepted k, so the first valid face hit always replaces it and later
			// hits replace it only if nearer; a returned 2 means no hit.
			CollisionPoint collision = new CollisionPoint
			{
				Side = CollisionSide.None,
                SegmentPosition = 2
			};

			//     TOP
			//    
			//   3----4
			//   |\   |
			// L 1 \  2  R
			//   |  \ |
			//   |   \5
			//   6----7
			//  \    /
			//    END

			if(B.ContainsPoint(Start))
			{
				collision.Side = CollisionSide.Inside;
				collision.SegmentPosition = 0;
				return collision;
			} 

			// Check AABB
			float maxx = FloatUtils.Max(Start.X, End.X);
			float minx = FloatUtils.Min(Start.X, End.X);
			float maxy = FloatUtils.Max(Start.Y, End.Y);
			float miny = FloatUtils.Min(Start.Y, End.Y);
			float maxz = FloatUtils.Max(Start.Z, End.Z);
			float minz = FloatUtils.Min(Start.Z, End.Z);
			// Rejects quickly when the segment's bounding box lies wholly outside B, leaving the
			// result at None and 2.
			if(maxx < B.Left || minx > B.Right || maxy < B.Back || miny > B.Front || maxz < B.Bottom || minz > B.Top)
				return collision;

			// B is then shifted by -Start, so each face value below is its offset from Start and
			// the line is Start + k*direction.
			Point direction = End - Start;

			// Translate the problem so that Start is at the origin 
			B.Position -= Start;

			if(direction.X > 0) // Moving towards positive X
			{
				// Find out if the path is going through the left plane of the box
				// Check intersection of segment with 0/1 plane
				float interceptbackfrontATapointZero = (B.Left * direction.Y) / (direction.X);
				float interceptbackfrontBTapointZero = (B.Left * direction.Z) / (direction.X);
				if(interceptbackfrontATapointZero >= B.Back && interceptbackfrontATapointZero <= B.Front && interceptbackfrontBTapointZero >= B.Bottom && interceptbackfrontBTapointZero <= B.Top)
				{
					// v = Start + k*(End - Start)
					float k = (B.Left) / direction.X;
					if(k >= 0 && k <= 1 && k < collision.SegmentPosition) // Did not move negative
					{
						// Intersection!
						collision.Side = CollisionSide.Left;
						collision.SegmentPosition = k;
					}
				}
			}
			else if(direction.X < 0)
			{
				// Same for plane 1/5
				float interceptbackfrontATapointZero = (B.Right * direction.Y) / (direction.X);
				// When moving toward negative X, the segment can only enter through the Right
				// face.
				float interceptbackfrontBTapointZero = (B.Right * direction.Z) / (direction.X);
				if(interceptbackfrontATapointZero >= B.Back && interceptbackfrontATapointZero <= B.Front && interceptbackfrontBTapointZero >= B.Bottom && interceptbackfrontBTapointZero <= B.Top)
				{
					float k = (B.Right) / direction.X;
					if(k >= 0 && k <= 1 && k < collision.SegmentPosition)
					{
						collision.Side = CollisionSide.Right;
						collision.SegmentPosition = k;
					}
				}
			}

			// Y movement enters through Back when positive and through Front when negative. The
			// nearest-hit rule keeps an earlier X hit unless this one is closer.
			if(direction.Y > 0)
			{
				// Same for plane 1/3
				float interceptleftrightATapointZero = (B.Back * direction.X) / (direction.Y);
				float interceptleftrightBTapointZero = (B.Back * direction.Z) / (direction.Y);
				if(interceptleftrightATapointZero >= B.Left && interceptleftrightATapointZero <= B.Right && interceptleftrightBTapointZero >= B.Bottom && interceptleftrightBTapointZero <= B.Top)
				{
					float k = (B.Back) / direction.Y;
					if(k >= 0 && k <= 1 && k < collision.SegmentPosition)
					{
						collision.Side = CollisionSide.Back;
						collision.SegmentPosition = k;
					}
				}
			}
			else if(direction.Y < 0)
			{
				// Same for plane 6/7
				float interceptleftrightATapointZero = (B.Front * direction.X) / (direction.Y);
				float interceptleftrightBTapointZero = (B.Front * direction.Z) / (direction.Y);
				if(interceptleftrightATapointZero >= B.Left && interceptleftrightATapointZero <= B.Right && interceptleftrightBTapointZero >= B.Bottom && interceptleftrightBTapointZero <= B.Top)
				{
					float k = (B.Front) / direction.Y;
					if(k >= 0 && k <= 1 && k < collision.SegmentPosition)
					{
						collision.Side = CollisionSide.Front;
						collision.SegmentPosition = k;
					}
				}
			}

			// Z movement enters through Bottom when positive and through Top when negative.
			if(direction.Z > 0)
			{
				// Same for plane 1/2/3/4/5
				float interceptleftrightATapointZero = (B.Bottom * direction.X) / (direction.Z);
				float interceptleftrightBTapointZero = (B.Bottom * direction.Y) / (direction.Z);
				if(interceptleftrightATapointZero >= B.Left && interceptleftrightATapointZero <= B.Right && interceptleftrightBTapointZero >= B.Back && interceptleftrightBTapointZero <= B.Front)
				{
					float k = (B.Bottom) / direction.Z;
					if(k >= 0 && k <= 1 && k < collision.SegmentPosition)
					{
						collision.Side = CollisionSide.Bottom;
						collision.SegmentPosition = k;
					}
				}
			}
			else if(direction.Z < 0)
			{
				// Same for plane 6/7
				float interceptleftrightATapointZero = (B.Top * direction.X) / (direction.Z);
				float interceptleftrightBTapointZero = (B.Top * direction.Y) / (direction.Z);
				if(interceptleftrightATapointZero >= B.Left && interceptleftrightATapointZero <= B.Right && interceptleftrightBTapointZero >= B.Back && interceptleftrightBTapointZero <= B.Front)
				{
					float k = (B.Top) / direction.Z;
					if(k >= 0 && k <= 1 && k < collision.SegmentPosition)
					{
						collision.Side = CollisionSide.Top;
						collision.SegmentPosition = k;
					}
				}
			}
				
			return collision; 
		}
	}
}
