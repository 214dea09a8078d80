// Stand-in for UnityEngine.Camera (Unity engine, not rebuilt): view and projection state with real projection maths; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        private float fov = 60f;
        private float near = 0.3f;
        private float far = 1000f;
        private float orthoSize = 5f;
        private bool ortho;
        private Matrix4x4? customProjection;

        public Camera()
        {
            cameras.Add(this);
        }

        // Unity: the first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => ReferenceEquals(c, null) || c.isDestroyed);
                foreach (Camera camera in cameras)
                {
                    if (camera.gameObject != null && camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // Unity: the camera rendering now; nothing renders here, so none.
        public static Camera current => null;

        public float fieldOfView { get => fov; set => fov = value; }
        public float nearClipPlane { get => near; set => near = value; }
        public float farClipPlane { get => far; set => far = value; }
        public bool orthographic { get => ortho; set => ortho = value; }
        public float orthographicSize { get => orthoSize; set => orthoSize = value; }
        /// <summary>
        /// Read-only here, always derived from the pixel size and set to 1 when the height is zero;
        /// Unity's aspect can also be set.
        /// </summary>
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>
        /// This covers the whole target texture or screen. The stub has no viewport rect, so unlike
        /// Unity the pixel size and every projection below span the full target.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? BuildProjection();
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() => customProjection = null;

        // Projections ////

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = WorldToView(position);
            float[] clip = Multiply(Elements(projectionMatrix), new[] { view.x, view.y, view.z, 1f });
            float w = clip[3] != 0f ? clip[3] : 1f;
            return new Vector3(clip[0] / w * 0.5f + 0.5f, clip[1] / w * 0.5f + 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        /// <summary>
        /// This is private here, as is ScreenToViewportPoint, while Unity exposes both as public
        /// Camera methods.
        /// </summary>
        private Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 nearPoint = UnprojectView(position.x, position.y, -1f);
            Vector3 farPoint = UnprojectView(position.x, position.y, 1f);
            // point on the line near→far whose depth along the view axis is position.z
            float t = Mathf.Abs(farPoint.z - nearPoint.z) > 1e-12f ? (-position.z - nearPoint.z) / (farPoint.z - nearPoint.z) : 0f;
            Vector3 view = nearPoint + (farPoint - nearPoint) * t;
            return ViewToWorld(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        private Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Mathf.Max(1, pixelWidth), position.y / Mathf.Max(1, pixelHeight), position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewToWorld(UnprojectView(position.x, position.y, -1f));
            Vector3 end = ViewToWorld(UnprojectView(position.x, position.y, 1f));
            return new Ray(origin, (end - origin).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Maths ////

        // View space as Unity's worldToCameraMatrix: camera looks down -z, scale ignored.
        private Vector3 WorldToView(Vector3 world)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (world - t.position);
            return new Vector3(local.x, local.y, -local.z);
        }

        private Vector3 ViewToWorld(Vector3 view)
        {
            Transform t = transform;
            return t.position + t.rotation * new Vector3(view.x, view.y, -view.z);
        }

        private Vector3 UnprojectView(float viewportX, float viewportY, float ndcZ)
        {
            float[] inverse = Invert(Elements(projectionMatrix));
            float[] v = Multiply(inverse, new[] { viewportX * 2f - 1f, viewportY * 2f - 1f, ndcZ, 1f });
            float w = v[3] != 0f ? v[3] : 1f;
            return new Vector3(v[0] / w, v[1] / w, v[2] / w);
        }

        private Matrix4x4 BuildProjection()
        {
            var m = new Matrix4x4();
            if (ortho)
            {
                float top = orthoSize, right = orthoSize * aspect;
                m[0, 0] = 1f / right;
                m[1, 1] = 1f / top;
                m[2, 2] = -2f / (far - near);
                m[2, 3] = -(far + near) / (far - near);
                m[3, 3] = 1f;
            }
            else
            {
                float f = 1f / Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
                m[0, 0] = f / aspect;
                m[1, 1] = f;
                m[2, 2] = (far + near) / (near - far);
                m[2, 3] = 2f * far * near / (near - far);
                m[3, 2] = -1f;
            }
            return m;
        }

        private static float[] Elements(Matrix4x4 m)
        {
            var e = new float[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    e[r * 4 + c] = m[r, c];
                }
            }
            return e;
        }

        private static float[] Multiply(float[] m, float[] v)
        {
            var result = new float[4];
            for (int r = 0; r < 4; r++)
            {
                result[r] = m[r * 4] * v[0] + m[r * 4 + 1] * v[1] + m[r * 4 + 2] * v[2] + m[r * 4 + 3] * v[3];
            }
            return result;
        }

        // Gauss-Jordan with partial pivoting; a singular matrix yields zeros.
        private static float[] Invert(float[] m)
        {
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    a[r, c] = m[r * 4 + c];
                }
                a[r, r + 4] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                {
                    if (System.Math.Abs(a[r, col]) > System.Math.Abs(a[pivot, col])) pivot = r;
                }
                if (System.Math.Abs(a[pivot, col]) < 1e-12) return new float[16];
                for (int c = 0; c < 8; c++)
                {
                    (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                }
                double p = a[col, col];
                for (int c = 0; c < 8; c++) a[col, c] /= p;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double factor = a[r, col];
                    if (factor == 0.0) continue;
                    for (int c = 0; c < 8; c++) a[r, c] -= factor * a[col, c];
                }
            }
            var result = new float[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    result[r * 4 + c] = (float)a[r, c + 4];
                }
            }
            return result;
        }
    }
}
