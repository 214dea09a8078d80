using System;
using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;
using Xunit;

namespace Outpost.Tests.Senso
{
	// Ballistics.GetSpeedForRange: the launch speed (X along the ground, Y up) that lands a shell fired from yStart at the
	// given range under the given gravity, keeping the nominal speed's proportions.
	public class BallisticsTests
	{
		// Where a shell launched at that speed from that height comes down to the ground (y = 0)
		private static float LandingDistance(Point speed, float gravity, float yStart)
		{
			// Solves yStart + Vy·t + g·t²/2 = 0. With g negative, the minus root divided by g is
			// the positive landing time.
			double time = (-speed.Y - Math.Sqrt(speed.Y * speed.Y - 2.0 * gravity * yStart)) / gravity;
			return (float)(speed.X * time);
		}

		[Fact]
		public void ShellsLaunchedAtTheSpeedForARangeLandAtThatRange()
		{
			if (Isolated.Run(this)) return;

			// From a raised hand, at 45 degrees and at steeper and flatter proportions, near and far
			(float range, float gravity, float yStart, Point nominal)[] shots =
			{
				(8f, -9.8f, 1.2f, new Point(1f, 1f, 0f)),
				(12f, -20f, 1.2f, new Point(2f, 1f, 0f)),
				(3f, -9.8f, 0.5f, new Point(1f, 3f, 0f)),
				(5f, -9.8f, 0f, new Point(4f, 4f, 0f))
			};

			foreach (var shot in shots)
			{
				Point speed = Ballistics.GetSpeedForRange(shot.range, shot.gravity, shot.yStart, shot.nominal);
				// Both components positive: the shell goes forward and up.
				Assert.True(speed.X > 0 && speed.Y > 0, $"{shot.range}: launched {speed}");
				// Compared to 3 decimal places.
				Assert.Equal(shot.range, LandingDistance(speed, shot.gravity, shot.yStart), 3);
			}

			// Nothing to launch for no range, no gravity (the shot flies straight) or no nominal speed along the ground
			Assert.Equal(new Point(), Ballistics.GetSpeedForRange(0f, -9.8f, 1.2f, new Point(1f, 1f, 0f)));
			Assert.Equal(new Point(), Ballistics.GetSpeedForRange(8f, 0f, 1.2f, new Point(1f, 1f, 0f)));
			Assert.Equal(new Point(), Ballistics.GetSpeedForRange(8f, -9.8f, 1.2f, new Point(0f, 1f, 0f)));
		}
	}
}
