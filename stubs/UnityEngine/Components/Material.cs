// Stand-in for UnityEngine.Material, Shader, MaterialPropertyBlock, ShaderVariantCollection (Unity engine, not rebuilt): shader properties and keywords kept in dictionaries, readable back; nothing is drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Property values keyed by Shader.PropertyToID, shared by Material, MaterialPropertyBlock and Shader globals.
    internal sealed class ShaderPropertyStore
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Set(int id, object value) => values[id] = value;
        public T Get<T>(int id, T fallback) => values.TryGetValue(id, out object v) && v is T t ? t : fallback;
        public object Raw(int id) => values.TryGetValue(id, out object v) ? v : null;
        public void Clear() => values.Clear();
        public void CopyFrom(ShaderPropertyStore other)
        {
            foreach (KeyValuePair<int, object> pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }
    }

    // Which component made an asset instance (renderer.material, meshFilter.mesh, text.fontMaterial). Kept outside the
    // components so that a clone made by Instantiate does not inherit the ownership and makes its own instance, as in Unity.
    internal static class AssetInstances
    {
        private static readonly ConditionalWeakTable<Object, object> owners = new ConditionalWeakTable<Object, object>();

        public static bool OwnedBy(Object asset, object owner)
        {
            return !ReferenceEquals(asset, null) && owners.TryGetValue(asset, out object o) && ReferenceEquals(o, owner);
        }

        // As Unity: an owner's first read of a shared material copies it into one that owner keeps.
        public static Material OwnCopy(Material shared, object owner)
        {
            if (OwnedBy(shared, owner))
            {
                return shared;
            }

            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            Own(copy, owner);
            return copy;
        }

        public static void Own(Object asset, object owner)
        {
            if (!ReferenceEquals(asset, null))
            {
                owners.AddOrUpdate(asset, owner);
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly List<string> propertyNames = new List<string>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly ShaderPropertyStore globals = new ShaderPropertyStore();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        // Shaders are art: Find answers a blank shader of that name.
        public static Shader Find(string name)
        {
            lock (found)
            {
                // Unity's Shader.Find gives null for a shader it cannot find; this stub never
                // does, so a caller's null branch after Find never runs here.
                if (!found.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader { name = name };
                    found[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    propertyNames.Add(name);
                    id = propertyNames.Count;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        internal static string PropertyName(int id)
        {
            lock (propertyIds)
            {
                return id >= 1 && id <= propertyNames.Count ? propertyNames[id - 1] : "#" + id;
            }
        }

        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);

        public static void SetGlobalFloat(int id, float value) => globals.Set(id, value);
        public static void SetGlobalFloat(string name, float value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalColor(int id, Color value) => globals.Set(id, value);
        public static void SetGlobalColor(string name, Color value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalVector(int id, Vector4 value) => globals.Set(id, value);
        public static void SetGlobalVector(string name, Vector4 value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalTexture(int id, Texture value) => globals.Set(id, value);
        public static void SetGlobalTexture(string name, Texture value) => globals.Set(PropertyToID(name), value);

    }

    public class Material : Object
    {
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int MainTexStId = Shader.PropertyToID("_MainTex_ST");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private readonly ShaderPropertyStore properties = new ShaderPropertyStore();
        private readonly HashSet<string> keywords = new HashSet<string>();

        // A blank placeholder material (art does not exist).
        public Material()
        {
            shader = Shader.Find("Standard");
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            properties.CopyFrom(source.properties);
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTexId); set => SetTextureScale(MainTexId, value); }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void SetFloat(int id, float value) => properties.Set(id, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int id) => properties.Get(id, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        // Unity keeps ints as floats on a material.
        public void SetInt(int id, int value) => properties.Set(id, (float)value);
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int id) => (int)properties.Get(id, 0f);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));

        public void SetColor(int id, Color value) => properties.Set(id, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int id) => properties.Raw(id) switch { Color c => c, Vector4 v => (Color)v, _ => default(Color) };
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetVector(int id, Vector4 value) => properties.Set(id, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int id) => properties.Raw(id) switch { Vector4 v => v, Color c => (Vector4)c, _ => default(Vector4) };
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetTexture(int id, Texture value) => properties.Set(id, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int id) => properties.Get<Texture>(id, null);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        // Texture scale and offset live in the "<name>_ST" vector (xy scale, zw offset) as in Unity.
        public void SetTextureOffset(int id, Vector2 offset)
        {
            Vector4 st = GetST(id);
            SetST(id, new Vector4(st.x, st.y, offset.x, offset.y));
        }

        public void SetTextureOffset(string name, Vector2 offset) => SetTextureOffset(Shader.PropertyToID(name), offset);

        public Vector2 GetTextureOffset(int id)
        {
            Vector4 st = GetST(id);
            return new Vector2(st.z, st.w);
        }

        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));

        public void SetTextureScale(int id, Vector2 scale)
        {
            Vector4 st = GetST(id);
            SetST(id, new Vector4(scale.x, scale.y, st.z, st.w));
        }


        public Vector2 GetTextureScale(int id)
        {
            Vector4 st = GetST(id);
            return new Vector2(st.x, st.y);
        }


        private readonly Dictionary<int, int> stIds = new Dictionary<int, int>();

        private int StId(int textureId)
        {
            if (textureId == MainTexId) return MainTexStId;
            if (!stIds.TryGetValue(textureId, out int id))
            {
                id = Shader.PropertyToID(Shader.PropertyName(textureId) + "_ST");
                stIds[textureId] = id;
            }
            return id;
        }

        private Vector4 GetST(int textureId) => properties.Get(StId(textureId), new Vector4(1f, 1f, 0f, 0f));
        private void SetST(int textureId, Vector4 st) => properties.Set(StId(textureId), st);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly ShaderPropertyStore properties = new ShaderPropertyStore();

        internal ShaderPropertyStore Store => properties;
        public void Clear() => properties.Clear();

        public void SetFloat(int id, float value) => properties.Set(id, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int id) => properties.Get(id, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetColor(int id, Color value) => properties.Set(id, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int id) => properties.Get(id, default(Color));
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetVector(int id, Vector4 value) => properties.Set(id, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int id) => properties.Get(id, default(Vector4));
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetTexture(int id, Texture value) => properties.Set(id, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int id) => properties.Get<Texture>(id, null);
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }

        // Shader compilation does not exist here: warming up only records that it was asked.
        public void WarmUp() => isWarmedUp = true;
    }
}
