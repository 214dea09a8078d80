/*
 * Returns a launch velocity that keeps nominalSpeed's Y/X slope m and picks X so that yStart +
 * m*range - |gravity|/2*(range/X)^2 = 0. For example, range 10, gravity 8, yStart 0 and slope 1
 * give X = Y ≈ 6.32. Zero range, zero gravity or zero nominal X return an unset Point.
 */
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Physics
{
	public class Ballistics
	{
		public static Point GetSpeedForRange(float range, float gravity, float yStart, Point nominalSpeed)
		{
			Point speed = new Point();

			if (range == 0) return speed;

			if (gravity != 0 && nominalSpeed.X != 0)
			{
				// Useful sources:
				// http://www.maa.org/media/mathland/mathland_2_17.pdf
				// https://en.wikipedia.org/wiki/Projectile_motion#Angle_.CE.B8_required_to_hit_coordinate_.28x.2Cy.29
				
				// Calculate the launch angle
				float a = gravity;
				float m = nominalSpeed.Y / nominalSpeed.X;
				float A = range * FloatUtils.Sqrt(FloatUtils.Abs(a));
				float B = FloatUtils.Sqrt(2) * FloatUtils.Sqrt(FloatUtils.Abs(yStart + m * range));
				speed.X = A / B;
				speed.Y = speed.X * m;
			}

			return speed;
		}

	}
}
