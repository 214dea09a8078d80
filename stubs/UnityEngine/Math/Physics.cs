// Stand-in for UnityEngine.Physics and Physics2D (Unity engine, not rebuilt): no physics world is simulated; a ray query meets the colliders the scenes' objects hold.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;

        /// <summary>The nearest enabled collider of an active object that the ray meets.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.enabled && collider.Raycast(ray, out float distance) && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.transform = collider.transform;
                }
            }
            return hitInfo.transform != null;
        }
    }

    public static class Physics2D
    {
        public static bool autoSimulation { get; set; } = true;
    }
}
