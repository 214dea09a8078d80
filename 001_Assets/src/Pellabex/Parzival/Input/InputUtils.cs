/*
 * Turns a screen position into a ground position by casting a camera ray onto one of three
 * horizontal planes. The primary plane is used normally. During special fire, the flare plane is
 * used if the user's mercenary has a flare, and the special plane otherwise. Init caches
 * Camera.main, so it must run before any call that leaves out the camera.
 */
using Pellabex.Outpost.Game;
using UnityEngine;

namespace Pellabex.Parzival.Input
{
    public static class InputUtils
    {
        /// <summary>
        /// All three planes start at height zero. Because they are public and writable, other code
        /// can replace them with planes at other heights.
        /// </summary>
        public static Plane PrimaryXZPlane = new Plane(Vector3.up, Vector3.zero);
        public static Plane SpecialXZPlane = new Plane(Vector3.up, Vector3.zero);
        public static Plane FlareXZPlane = new Plane(Vector3.up, Vector3.zero);

        private static UnityEngine.Camera mainCamera;

        public static void Init()
        {
            mainCamera = UnityEngine.Camera.main;
        }

        public static bool GetXZPlaneInputWorldPosition(Vector3 screenPosition,
                                                        out Vector3 worldPosition,
                                                        UnityEngine.Camera camera = null)
        {
            if (camera == null)
            {
                camera = mainCamera;
            }

            var worldPlane = PrimaryXZPlane;
            if (GameController.Instance.IsSpecialFireActive)
            {
                worldPlane = GameController.Instance.UserMercenary.HasFlare
                    ? FlareXZPlane
                    : SpecialXZPlane;
            }

            var worldRay = camera.ScreenPointToRay(screenPosition);

            // Plane.Raycast returns false when the ray is parallel to the plane or the plane lies
            // behind the ray origin. The caller then gets false and a zero vector.
            if (!worldPlane.Raycast(worldRay, out var hit))
            {
                worldPosition = Vector3.zero;
                return false;
            }

            var point = worldRay.GetPoint(hit);
            // Height is flattened, so a hit at (3, 2, 5) on a raised plane comes back as (3, 0,
            // 5).
            point.y = 0;

            worldPosition = point;

            return true;
        }
    }
}
