// Stand-in for UnityEngine.Collider and CapsuleCollider (Unity engine, not rebuilt): the shape a prefab holds, which Physics' ray queries meet; nothing is simulated.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The distance along the ray to where it enters the shape; false when it misses or the shape is behind the ray.</summary>
        internal abstract bool Raycast(Ray ray, out float distance);
    }

    /// <summary>A capsule along the object's up axis: its centre, radius and height in the object's space.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // The capsule is the cylinder around the segment between its end spheres' centres, and those spheres: the ray
        // enters it where it first enters one of them.
        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            Vector3 half = Vector3.up * Mathf.Max(0f, height * 0.5f - radius);
            Vector3 a = transform.TransformPoint(center - half), b = transform.TransformPoint(center + half);
            Vector3 d = ray.direction;
            float length = Vector3.Distance(a, b);
            distance = float.PositiveInfinity;
            if (length > 0f)
            {
                Vector3 n = (b - a) / length, oa = ray.origin - a;
                Vector3 dp = d - n * Vector3.Dot(d, n), op = oa - n * Vector3.Dot(oa, n);
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - r * r;
                if (qa > 1e-8f && qb * qb - qa * qc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(qb * qb - qa * qc)) / qa, along = Vector3.Dot(oa + d * t, n);
                    if (t >= 0f && along >= 0f && along <= length) distance = t;
                }
            }
            foreach (Vector3 end in new[] { a, b })
            {
                Vector3 oc = ray.origin - end;
                float k = Vector3.Dot(d, oc), h = k * k - (Vector3.Dot(oc, oc) - r * r);
                float t = h >= 0f ? -k - Mathf.Sqrt(h) : -1f;
                if (t >= 0f && t < distance) distance = t;
            }
            return !float.IsPositiveInfinity(distance);
        }
    }
}
