namespace Pellabex.Senso.Math
{
	public static class FloatUtils
	{
		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static float Abs(float value)
		{
			return value < 0 ? -value : value;
		}

		public static float Sqrt(float value)
		{
			return (float)System.Math.Sqrt(value);
		}

		/// <summary>
		/// Moves a towards b by the given factor (0 = a, 1 = b)
		/// </summary>
		public static float Interpolate(float a, float b, float factor)
		{
			return a + (b - a) * factor;
		}

		/// <summary>
		/// Normalises an angle to 0..360
		/// </summary>
		public static float NormalizeAngle(float angle)
		{
			// The remainder keeps the sign of the angle: -90 % 360 is -90, which becomes 270; 360
			// becomes 0.
			angle %= 360f;
			if (angle < 0)
			{
				angle += 360f;
			}
			return angle;
		}

		/// <summary>
		/// Signed shortest turn (-180..180) that takes angle a to angle b
		/// </summary>
		public static float AngleDifference(float a, float b)
		{
			float difference = NormalizeAngle(b - a);
			// Exactly 180 stays +180. Example: a 350, b 10 gives NormalizeAngle(-340) = 20.
			if (difference > 180f)
			{
				difference -= 360f;
			}
			return difference;
		}

		/// <summary>
		/// Sum of two angles, normalised to 0..360
		/// </summary>
		public static float SumAngles(float a, float b)
		{
			return NormalizeAngle(a + b);
		}

		/// <summary>
		/// Turns the current angle towards the target by at most rate degrees. Targets further than maxDifference degrees away
		/// (e.g. moving backwards) leave the angle as it is. The result is within 0..360.
		/// </summary>
		public static float ApproximateToAngle(float current, float target, float rate, int maxDifference)
		{
			float difference = AngleDifference(current, target);
			// current 0, target 170, maxDifference 90 returns 0 unchanged.
			if (Abs(difference) > maxDifference)
			{
				return current;
			}

			// Snaps onto the target instead of overshooting it: current 10, target 15, rate 10
			// gives 15.
			if (Abs(difference) <= rate)
			{
				return NormalizeAngle(target);
			}

			return NormalizeAngle(current + (difference > 0 ? rate : -rate));
		}
	}
}
