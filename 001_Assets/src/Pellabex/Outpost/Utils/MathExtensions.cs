using Pellabex.Senso.Math;
using UnityEngine;

namespace Pellabex.Outpost.Utils
{
    /// <summary>
    /// Conversions between the game model's points and the engine's vectors (both use X/Z as the ground plane and Y as the height)
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// Converts a model point into an engine vector
        /// </summary>
        public static Vector3 ToVector3(this Point point)
        {
            // Axes copy straight across, X to x, Y to y, Z to z, with no swap, because both types
            // share the same ground plane.
            return new Vector3(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Converts an engine vector into a model point
        /// </summary>
        public static Point ToPoint(this Vector3 vector)
        {
            return new Point(vector.x, vector.y, vector.z);
        }
    }
}
