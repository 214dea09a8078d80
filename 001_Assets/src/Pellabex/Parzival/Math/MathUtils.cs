/*
 * Smoothing helpers that stay consistent across frame rates, plus small vector and bit-string
 * utilities. The three Lerp variants share one pattern. They return early when already at the
 * target and use Unity's plain lerp when UseExpLerp is false. Otherwise they turn the per-frame
 * rate into an exponential decay over deltaTime.
 */
using UnityEngine;

namespace Pellabex.Parzival.Math
{
    public static class MathUtils
    {
        /// <summary>
        /// Global switch read by every Lerp overload; while it is false, deltaTime is ignored.
        /// </summary>
        public static bool UseExpLerp = false;
        private const int LerpBase = 2;

        public static float Lerp(float source, float target, float rate, float deltaTime = 1.0f)
        {
            if (Mathf.Approximately(source, target))
            {
                return source;
            }

            if (!UseExpLerp)
            {
                return Mathf.Lerp(source, target, rate);
            }

            // Converts the per-frame fraction into halvings per second, assuming 60 frames a
            // second. Rate 0.5 gives 60, so at deltaTime 1/60 the factor below is 2^-1 = 0.5,
            // matching one plain lerp step. At the default deltaTime of 1 the factor is (1 -
            // rate)^60.
            rate = -60.0f * Mathf.Log(1.0f - rate, LerpBase);

            // The arguments are swapped, so the factor is the share of the distance still left
            // rather than the share covered.
            return Mathf.Lerp(target, source, Mathf.Pow(LerpBase, -rate * deltaTime));
        }

        public static Vector3 Lerp(Vector3 source, Vector3 target, float rate, float deltaTime = 1.0f)
        {
            // Unity's Vector3 equality is approximate, so nearly equal vectors also return early.
            if (source == target)
            {
                return source;
            }

            if (!UseExpLerp)
            {
                return Vector3.Lerp(source, target, rate);
            }

            rate = -60.0f * Mathf.Log(1.0f - rate, LerpBase);

            return new Vector3
            {
                x = Mathf.Lerp(target.x, source.x, Mathf.Pow(LerpBase, -rate * deltaTime)),
                y = Mathf.Lerp(target.y, source.y, Mathf.Pow(LerpBase, -rate * deltaTime)),
                z = Mathf.Lerp(target.z, source.z, Mathf.Pow(LerpBase, -rate * deltaTime)),
            };
        }

        public static float LerpAngle(float source, float target, float rate, float deltaTime = 1.0f)
        {
            if (Mathf.Approximately(source, target))
            {
                return source;
            }

            if (!UseExpLerp)
            {
                return Mathf.LerpAngle(source, target, rate);
            }

            rate = -60.0f * Mathf.Log(1.0f - rate, LerpBase);

            return Mathf.LerpAngle(target, source, Mathf.Pow(LerpBase, -rate * deltaTime));
        }

        public static string ToBin(int value, int len)
        {
            // Recurses on the higher bits first, so the result is most significant bit first:
            // ToBin(5, 4) gives "0101".
            return (len > 1 ? ToBin(value >> 1, len - 1) : null) + "01"[value & 1];
        }

        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            // Moves the point into pivot-relative space, rotates it by the Euler angles, then
            // moves it back.
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }

        // https://forum.unity.com/threads/how-do-i-rotate-a-vector3-about-a-pivot-point.737305/
        public static Vector3 RotateAroundPivot(this Vector3 point, Vector3 pivot, Vector3 angles)
        {
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }
    }
}
