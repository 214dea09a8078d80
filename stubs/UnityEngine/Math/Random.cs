// Stand-in for UnityEngine.Random (Unity engine, not rebuilt): xorshift128 generator; float Range inclusive, int Range max-exclusive.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object Gate = new object();
        private static uint s0, s1, s2, s3;

        static Random()
        {
            // Seeded from the clock at start-up, as Unity does; words spread as Mersenne Twister's seeding does.
            s0 = (uint)(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        /// <summary>Random float in [0, 1], both ends included.</summary>
        public static float value => (NextUInt() & 0x7FFFFF) / 8388607f;

        /// <summary>Random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return (1f - t) * minInclusive + t * maxInclusive;
        }

        /// <summary>Random int in [minInclusive, maxExclusive); min when they are equal; in (max, min] when max is below min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            uint back = (uint)((long)minInclusive - maxExclusive);
            return (int)(minInclusive - NextUInt() % back);
        }

        private static uint NextUInt()
        {
            lock (Gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }
    }
}
