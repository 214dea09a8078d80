using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;
using Xunit;

namespace Outpost.Tests.Senso
{
	// The collision rules the tick moves entities by: which face of a tile box a moving point crosses first and where,
	// when two colliders overlap, and a collider standing on, beside or under a tile.
	public class CollisionTests
	{
		// A unit tile box around x = 0, z = 0, one unit tall (Box(left, top, right, bottom, front, back))
		private static readonly Box Tile = new Box(-0.5f, 0.5f, 0.5f, -0.5f, 1f, 0f);

		private static CollisionPoint Segment(float x0, float y0, float z0, float x1, float y1, float z1)
		{
			// In Box, top and bottom bound z, while front and back bound y (the height). So travel
			// along +z hits Bottom and a fall hits Front.
			return Collisions.SegmentBoxCollision(new Point(x0, y0, z0), new Point(x1, y1, z1), Tile);
		}

		[Fact]
		public void SegmentsHitTheFaceTheyCrossFirst()
		{
			if (Isolated.Run(this)) return;

			// One face per direction of travel, at the fraction of the segment where it is crossed
			CollisionPoint left = Segment(-2f, 0.5f, 0f, 2f, 0.5f, 0f);
			// The segment is 4 long, and the face at x = -0.5 is reached after 1.5: 1.5 / 4 =
			// 0.375.
			Assert.Equal((CollisionSide.Left, 0.375f), (left.Side, left.SegmentPosition));
			Assert.Equal(CollisionSide.Right, Segment(2f, 0.5f, 0f, -2f, 0.5f, 0f).Side);
			Assert.Equal(CollisionSide.Bottom, Segment(0f, 0.5f, -2f, 0f, 0.5f, 2f).Side);
			Assert.Equal(CollisionSide.Top, Segment(0f, 0.5f, 2f, 0f, 0.5f, -2f).Side);
			CollisionPoint falling = Segment(0f, 3f, 0f, 0f, -1f, 0f);
			// The fall is 4 long from y = 3, and the top at y = 1 is reached after 2: 0.5.
			Assert.Equal((CollisionSide.Front, 0.5f), (falling.Side, falling.SegmentPosition));
			Assert.Equal(CollisionSide.Back, Segment(0f, -1f, 0f, 0f, 3f, 0f).Side);

			// Diagonals: the face whose plane is crossed inside the box, not the other plane crossed beside it
			Assert.Equal(CollisionSide.Left, Segment(-2f, 0.5f, -1.5f, 1f, 0.5f, 1.5f).Side);
			// At z = -0.5 (t = 0.5) x is 0, inside. The plane x = -0.5 is crossed at t = 1/3, but
			// at z = -1.
			Assert.Equal(CollisionSide.Bottom, Segment(-1.5f, 0.5f, -2f, 1.5f, 0.5f, 1f).Side);

			// Starting inside, passing beside, stopping short, passing over
			CollisionPoint inside = Segment(0f, 0.5f, 0f, 3f, 0.5f, 0f);
			// A start inside reports Inside at position 0.
			Assert.Equal((CollisionSide.Inside, 0f), (inside.Side, inside.SegmentPosition));
			// z = 1 is outside the box's z range of -0.5..0.5.
			Assert.Equal(CollisionSide.None, Segment(-2f, 0.5f, 1f, 2f, 0.5f, 1f).Side);
			Assert.Equal(CollisionSide.None, Segment(-2f, 0.5f, 0f, -1f, 0.5f, 0f).Side);
			// y = 1.5 is above the box's height of 1.
			Assert.Equal(CollisionSide.None, Segment(-2f, 1.5f, 0f, 2f, 1.5f, 0f).Side);
		}

		[Fact]
		public void CollidersMeetOnlyWhenTheyOverlap()
		{
			if (Isolated.Run(this)) return;

			// A mercenary-sized collider standing on the ground
			Cylinder body = new Cylinder(new Point(0f, 0f, 0f), 0.4f, 1.8f);

			// The radii add to 0.8: centres 0.7 apart overlap, 0.81 apart do not.
			Assert.True(Collisions.CylinderVsCylinder(body, new Cylinder(new Point(0.7f, 0f, 0f), 0.4f, 1.8f)));
			Assert.False(Collisions.CylinderVsCylinder(body, new Cylinder(new Point(0.81f, 0f, 0f), 0.4f, 1.8f)));
			// The body spans y 0..1.8. A collider from 1.7 overlaps it, one from 1.9 is above it,
			// and one from -0.6 ends at -0.1, below it.
			Assert.True(Collisions.CylinderVsCylinder(body, new Cylinder(new Point(0.5f, 1.7f, 0f), 0.4f, 0.5f)));
			Assert.False(Collisions.CylinderVsCylinder(body, new Cylinder(new Point(0.5f, 1.9f, 0f), 0.4f, 0.5f)));
			Assert.False(Collisions.CylinderVsCylinder(body, new Cylinder(new Point(0.5f, -0.6f, 0f), 0.4f, 0.5f)));

			// A bullet that went through the body between two ticks hits it, though it ends beyond it
			Cylinder bullet = new Cylinder(new Point(3f, 1.2f, 0f), 0.1f, 0.1f);
			// The end position alone is 3 away; only the sweep from x = -3 crosses the body.
			Assert.False(Collisions.CylinderVsCylinder(bullet, body));
			Assert.True(Collisions.BulletCylinderVsCylinder(new Point(-3f, 1.2f, 0f), bullet, body));

			// ... but not one passing beside it, one that stopped short of it, or one flying over its head
			Assert.False(Collisions.BulletCylinderVsCylinder(new Point(-3f, 1.2f, 0.6f), new Cylinder(new Point(3f, 1.2f, 0.6f), 0.1f, 0.1f), body));
			Assert.False(Collisions.BulletCylinderVsCylinder(new Point(-3f, 1.2f, 0f), new Cylinder(new Point(-1f, 1.2f, 0f), 0.1f, 0.1f), body));
			// y = 2 is above the body's top at 1.8.
			Assert.False(Collisions.BulletCylinderVsCylinder(new Point(-3f, 2f, 0f), new Cylinder(new Point(3f, 2f, 0f), 0.1f, 0.1f), body));
		}

		[Fact]
		public void CollidersStandOnTilesWadeThroughWaterAndStopAtWalls()
		{
			if (Isolated.Run(this)) return;

			// A collider standing on the tile's top moves across it freely; one falling onto it lands on its top
			Point onTop = new Point(0f, 1.001f, 0f);
			// The collider's base at 1.001 sits just above the tile's top at 1.
			Assert.Equal(CollisionSide.None, Collisions.CylinderVsBox(onTop, new Cylinder(new Point(0.3f, 1.001f, 0f), 0.4f, 1.8f), Tile).Side);
			Assert.Equal(CollisionSide.Front, Collisions.CylinderVsBox(new Point(0f, 2f, 0f), new Cylinder(new Point(0f, 0.5f, 0f), 0.4f, 0.5f), Tile).Side);

			// One walking on the ground into it stops at its side, a radius away from the face
			CollisionPoint wall = Collisions.CylinderVsBox(new Point(-1.5f, 0.001f, 0f), new Cylinder(new Point(-0.5f, 0.001f, 0f), 0.4f, 1.8f), Tile);
			// The centre stops a radius (0.4) before the face at x = -0.5, i.e. at x = -0.9. That
			// point is 0.6 along the 1-unit move.
			Assert.Equal((CollisionSide.Left, 0.6f), (wall.Side, wall.SegmentPosition));

			// A water tile has no height: a collider on the ground wades into it
			Box water = new Box(-0.5f, 0.5f, 0.5f, -0.5f, 0f, 0f);
			Assert.Equal(CollisionSide.None, Collisions.CylinderVsBox(new Point(-1.5f, 0.001f, 0f), new Cylinder(new Point(0f, 0.001f, 0f), 0.4f, 1.8f), water).Side);

			// A raised box (2 to 3 high) is walked under by a short collider and hit by a tall one
			Box raised = new Box(-0.5f, 0.5f, 0.5f, -0.5f, 3f, 2f);
			// A 1.8 tall collider from y = 0.001 tops out below 2. The one from 0.5 reaches 2.3,
			// into the box.
			Assert.Equal(CollisionSide.None, Collisions.CylinderVsBox(new Point(-1.5f, 0.001f, 0f), new Cylinder(new Point(0f, 0.001f, 0f), 0.4f, 1.8f), raised).Side);
			Assert.Equal(CollisionSide.Left, Collisions.CylinderVsBox(new Point(-1.5f, 0.5f, 0f), new Cylinder(new Point(0f, 0.5f, 0f), 0.4f, 1.8f), raised).Side);
		}
	}
}
