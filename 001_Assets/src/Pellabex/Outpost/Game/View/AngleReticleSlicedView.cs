/*
 * Draws a flat fan-shaped reticle every frame. Rays spread across an arc from a start angle are
 * cast with ReticleUtils.Raycast, and each ray ends either at a hit or at full range. Each ray end
 * becomes a vertex of a triangle fan around an apex at the offset point. Reset must run before
 * Update, because it allocates the vertex and UV arrays and builds the fixed triangle indices that
 * Update fills in each frame.
 */
using UnityEngine;
using Pellabex.Senso.Physics;
namespace Pellabex.Outpost.Game.View
{
    public class AngleReticleSlicedView : MonoBehaviour, IReticleView
    {
        [SerializeField] private int rayCount;
        [SerializeField] private float angle;
        [SerializeField] private float range;
        [SerializeField] private Material arcMaterial;

        private Vector3[] vertices;
        private Mesh mesh;
        private Vector2[] uvs;
        private Vector3 offset;
        private bool initialised = false;
        private float startAngle;

        /// <summary>
        /// Centres the arc on forward, so angle 60 spans -30° to +30°.
        /// </summary>
        public void SetParams(float angle, float range, float[] height)
        {
            SetParams(angle, range, height,-angle/2.0f);
        }

        public void SetParams(float angle, float range, float[] height, float startAngle)
        {
            this.startAngle = startAngle;
            this.angle = angle;
            this.range = range;
            // height must have at least three entries, used as the x, y and z of the apex offset.
            offset = new Vector3(height[0], height[1], height[2]);
        }

        private void Update()
        {
            float converted = angle * Mathf.Deg2Rad;
            float convertedStartAngle = startAngle * Mathf.Deg2Rad;
            // Angle between adjacent rays, which needs rayCount of at least 2. For example,
            // rayCount 5, angle 60 and start -30 give rays at -30, -15, 0, 15 and 30 degrees.
            float angleTick = converted / (rayCount - 1);

            // The offset is turned a quarter turn about Y. It then serves as the world-space ray
            // origin and as the fan apex in mesh space.
            Vector3 rotatedOffset = Quaternion.Euler(0, -90, 0) * offset;
            Vector3 rayStart = transform.TransformPoint(rotatedOffset);
            for (int i = 0; i < rayCount; i++)
            {
                Vector3 rayDirection = new Vector3(Mathf.Sin(convertedStartAngle), 0, Mathf.Cos(convertedStartAngle));
                Vector3 rotatedDirection = transform.TransformDirection(rayDirection);

                Ray ray = new Ray(rayStart, rotatedDirection);
                CollisionPoint collisionPoint;
                if (ReticleUtils.Raycast(ray, out collisionPoint, range))
                {
                    // The distance to a hit is measured from the tile coordinates at the offset's
                    // height, so a blocked ray ends short of range.
                    Vector3 hitPoint = new Vector3(collisionPoint.TileX, offset.y, collisionPoint.TileZ);
                    float distance = Vector3.Distance(hitPoint, rayStart);
                    Vector3 scaledDirection = rayDirection * distance + rotatedOffset;
                    vertices[i] = scaledDirection;
                    // u spreads the rays across the texture, and v is the fraction of range
                    // reached, so a hit halfway out gives 0.5.
                    uvs[i] = new Vector2(1f/rayCount*i, distance/range);
                }
                else
                {
                    Vector3 dynamicSizedBorder = rayDirection * range + rotatedOffset;
                    vertices[i] = dynamicSizedBorder;
                    uvs[i] = new Vector2(1f/rayCount*i, 1);
                }

                convertedStartAngle += angleTick;
            }

            vertices[rayCount] = rotatedOffset;

            mesh.uv = uvs;
            mesh.vertices = vertices;
            // Graphics.DrawMesh renders for the current frame only, hence the call in every
            // Update. The rotation uses yaw alone so the fan stays flat.
            UnityEngine.Graphics.DrawMesh(mesh, transform.position, Quaternion.Euler(0, transform.eulerAngles.y, 0), arcMaterial, 0);
        }
        
        public void Disable()
        {
            // The early return skips redundant toggling when the reticle is already in the
            // requested state.
            if (enabled == false) return;

            enabled = false;
            gameObject.SetActive(false);
        }
        
        public void Enable()
        {
            if (enabled) return;

            enabled = true;
            gameObject.SetActive(true);
        }
        
        public void Reset()
        {
            // One vertex per ray plus the apex at index rayCount. The fan has rayCount-1
            // triangles, so 5 rays give 6 vertices and 12 indices.
            int corners = rayCount + 1;
            vertices = new Vector3[corners];
            var triangles = new int[(corners - 2) * 3];
            mesh = new Mesh();
            mesh.MarkDynamic();

            uvs = new Vector2[corners];
            // The apex UV sits at the bottom centre of the texture.
            uvs[uvs.Length-1] = new Vector2(0.5f, 0);

            for (int i = 0; i < uvs.Length-1; ++i)
            {
                uvs[i] = new Vector2(1f/rayCount*i, 1);
            }

            int currentTriangle = 0;
            for (int i = 0; i < rayCount - 1; i++)
            {
                // Each triangle joins the apex to two neighbouring ray ends, in the order apex, i,
                // i+1.
                triangles[currentTriangle] = rayCount;
                currentTriangle++;
                triangles[currentTriangle] = i;
                currentTriangle++;
                triangles[currentTriangle] = i + 1;
                currentTriangle++;
            }

            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uvs;

            if (!initialised)
            {
                UnityEngine.Graphics.DrawMesh(mesh, transform.position, Quaternion.Euler(0, transform.eulerAngles.y, 0), arcMaterial, 0);
                initialised = true;
            }
        }
    }
}
