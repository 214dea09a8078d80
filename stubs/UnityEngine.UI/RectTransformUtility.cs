// Stand-in for UnityEngine.RectTransformUtility (Unity UI module, not rebuilt): screen point to rectangle-local point and relative bounds, with the real geometry.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Unity: the screen ray (from the camera, or straight into an overlay canvas) meets the rectangle's plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            var plane = new Plane(rect.rotation * -Vector3.forward, rect.position);
            if (!plane.Raycast(ray, out float distance))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(ray.GetPoint(distance));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        // The box, in root's local space, around the corners of child and every active RectTransform below it.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child != null ? child.GetComponentsInChildren<RectTransform>(false) : new RectTransform[0];
            if (root == null || rects.Length == 0)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            var corners = new Vector3[4];
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (RectTransform rect in rects)
            {
                rect.GetWorldCorners(corners);
                foreach (Vector3 corner in corners)
                {
                    Vector3 p = root.InverseTransformPoint(corner);
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
            }
            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);
            return bounds;
        }
    }
}
