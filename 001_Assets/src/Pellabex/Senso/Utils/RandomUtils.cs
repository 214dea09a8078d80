/*
 * Wraps one shared System.Random for float and int draws and for picking an item by cumulative
 * weight.
 */
using System;
using System.Linq;

namespace Pellabex.Senso.Utils
{
	public class RandomUtils
	{
		static Random rnd = new Random();

		public RandomUtils ()
		{
		}

		/// <summary>
		/// Returns min plus range times a value in [0, 1), so max itself is never returned.
		/// </summary>
		public static float GetRandom(float min, float max)
		{
			float range = max - min;
			return (float)rnd.NextDouble() * range + min;
		}

		public static float GetRandom()
		{
			return GetRandom(0f, 1f);
		}

		/// <summary>
		/// max is exclusive, as in Random.Next, and min == max returns min.
		/// </summary>
		public static int GetRandom(int min, int max)
		{
			return rnd.Next(min, max);
		}

		/// <summary>
		/// Walks the running sum of biases and returns the first item whose sum reaches the draw;
		/// for example, biases 1 and 3 with a draw of 2.0 return the second item. A draw of 0
		/// returns the first item even if its bias is 0, and the last item is the fallback.
		/// </summary>
		public static object BiasedRandom(object[] items, float[] biases, float totalBias = -1)
        {
			if (totalBias < 0)
				totalBias = biases.Sum();

            float value = GetRandom() * totalBias;
            int count = biases.Length;
			float current = 0;
            for (var i = 0; i < count; ++i)
            {
				current += biases[i];
                if (value <= current)
                    return items[i];
            }

            return items[count - 1];
        }

		/// <summary>
		/// Performs the same walk with integer biases summed into an int total.
		/// </summary>
		public static object BiasedRandom(object[] items, int[] biases, int totalBias = -1)
        {
			if (totalBias < 0)
				totalBias = biases.Sum();

            float value = GetRandom() * totalBias;
            int count = biases.Length;
			float current = 0;
            for (var i = 0; i < count; ++i)
            {
				current += biases[i];
                if (value <= current)
                    return items[i];
            }

            return items[count - 1];
        }
	}
}
