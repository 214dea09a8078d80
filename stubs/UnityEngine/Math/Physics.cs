// Stand-in for UnityEngine.Physics and Physics2D (Unity engine, not rebuilt): no physics world is simulated, so every query hits nothing.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;

        /// <summary>No colliders exist in the stand-in: the ray hits nothing.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }

    public static class Physics2D
    {
        public static bool autoSimulation { get; set; } = true;
    }
}
