// Stand-in for UnityEngine renderers, Mesh, MeshFilter, Light, RenderSettings, LightmapSettings, Graphics and UnityEngine.Rendering enums (Unity engine, not rebuilt): state only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }

    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8
    }

    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }

    public enum GraphicsTier
    {
        Tier1 = 0,
        Tier2 = 1,
        Tier3 = 2
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material shared;
        private MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;

        // Materials are art: a renderer given none carries a blank one, as the prefab's renderer would have carried one.
        public Material sharedMaterial
        {
            // Unity returns null for a renderer that has no material; this getter never does,
            // since it creates a blank material on first read.
            get => shared ?? (shared = new Material { name = "Default-Material" });
            set => shared = value;
        }

        // Unity: the first read copies the shared material into one this renderer owns; assigning one makes it its own.
        public Material material
        {
            get => shared = AssetInstances.OwnCopy(sharedMaterial, this);
            set
            {
                shared = value;
                AssetInstances.Own(value, this);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            if (properties != null)
            {
                block.Store.CopyFrom(properties.Store);
            }
        }

        // World-space box: the mesh bounds carried through the transform, or a point at the transform.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = LocalMesh();
                Transform t = transform;
                if (mesh == null)
                {
                    return new Bounds(t.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Vector3 min = local.min, max = local.max;
                var world = new Bounds(t.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                }
                return world;
            }
        }

        internal virtual Mesh LocalMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }
        public Mesh sharedMesh { get; set; }

        internal override Mesh LocalMesh() => sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        // No trail is simulated, so there are no points to forget.
        public void Clear()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh assignedMesh;
        private bool meshAssigned;

        // On a placeholder the filter holds a blank mesh, as the prefab's filter would have held one.
        public Mesh sharedMesh
        {
            get
            {
                if (assignedMesh == null && !meshAssigned && PrefabParts.OnPlaceholder(this))
                {
                    assignedMesh = new Mesh { name = name };
                }
                return assignedMesh;
            }
            set
            {
                assignedMesh = value;
                meshAssigned = true;
            }
        }

        // Unity: reading mesh copies a shared mesh into one this filter owns; assigning one makes it its own.
        public Mesh mesh
        {
            get
            {
                Mesh current = sharedMesh;
                if (current != null && !AssetInstances.OwnedBy(current, this))
                {
                    current = current.Copy();
                    sharedMesh = current;
                    AssetInstances.Own(current, this);
                }
                return current;
            }
            set
            {
                sharedMesh = value;
                AssetInstances.Own(value, this);
            }
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private Color32[] colorArray = new Color32[0];
        private int[] triangleArray = new int[0];
        private Dictionary<int, Vector4[]> extraUvs = new Dictionary<int, Vector4[]>();

        public bool isDynamic { get; private set; }
        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])vertexArray.Clone();
            set
            {
                vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get => (Vector2[])uvArray.Clone();
            set => uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public Color32[] colors32
        {
            get => (Color32[])colorArray.Clone();
            set => colorArray = value == null ? new Color32[0] : (Color32[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])triangleArray.Clone();
            set => SetTriangles(value, 0);
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        // Channel 0 is uv; the other channels are kept as given.
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                uv = uvs?.ToArray();
                return;
            }
            extraUvs[channel] = uvs == null ? new Vector4[0] : uvs.ConvertAll(v => new Vector4(v.x, v.y, 0f, 0f)).ToArray();
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            if (channel == 0)
            {
                uv = uvs?.ConvertAll(v => new Vector2(v.x, v.y)).ToArray();
                return;
            }
            extraUvs[channel] = uvs == null ? new Vector4[0] : uvs.ToArray();
        }

        public void SetTriangles(List<int> inTriangles, int submesh) => SetTriangles(inTriangles?.ToArray(), submesh);

        // As Unity: indices must be whole triangles within the vertex array, else the call is refused.
        public void SetTriangles(int[] inTriangles, int submesh)
        {
            inTriangles = inTriangles ?? new int[0];
            if (inTriangles.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }
            foreach (int index in inTriangles)
            {
                if (index < 0 || index >= vertexArray.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + inTriangles.Length + ", VertexCount: " + vertexArray.Length);
                    return;
                }
            }
            // Unlike Unity, assigning triangles does not recalculate the bounds in this stub; only
            // setting the vertices does.
            triangleArray = (int[])inTriangles.Clone();
        }

        public void MarkDynamic() => isDynamic = true;

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            for (int i = 1; i < vertexArray.Length; i++)
            {
                b.Encapsulate(vertexArray[i]);
            }
            bounds = b;
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            uvArray = new Vector2[0];
            colorArray = new Color32[0];
            triangleArray = new int[0];
            extraUvs = new Dictionary<int, Vector4[]>();
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        internal Mesh Copy()
        {
            var copy = new Mesh
            {
                name = name + " Instance",
                vertexArray = (Vector3[])vertexArray.Clone(),
                uvArray = (Vector2[])uvArray.Clone(),
                colorArray = (Color32[])colorArray.Clone(),
                triangleArray = (int[])triangleArray.Clone(),
                extraUvs = new Dictionary<int, Vector4[]>(extraUvs),
                bounds = bounds,
                isDynamic = isDynamic
            };
            return copy;
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
        public static Material skybox { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }

    public enum LightmapsMode
    {
        NonDirectional = 0,
        CombinedDirectional = 1
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D shadowMask { get; set; }
    }

    public static class LightmapSettings
    {
        private static LightmapData[] lightmapArray = new LightmapData[0];

        public static LightmapData[] lightmaps
        {
            get => (LightmapData[])lightmapArray.Clone();
            set => lightmapArray = value == null ? new LightmapData[0] : (LightmapData[])value.Clone();
        }

        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.NonDirectional;
    }

    // Immediate-mode drawing and blits: nothing is drawn.
    public static class Graphics
    {
        /// <summary>
        /// A fixed starting tier in this stub, where Unity picks the tier from the graphics
        /// hardware.
        /// </summary>
        public static Rendering.GraphicsTier activeTier { get; set; } = Rendering.GraphicsTier.Tier3;

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
