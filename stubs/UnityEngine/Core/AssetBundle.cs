// Stand-in for UnityEngine.AssetBundle and Caching (Unity engine, not rebuilt): a bundle names its assets (JSON {"name","assets","data"}); loading an asset gives a blank placeholder, a data asset (ScriptableObject) the fields its "data" entry holds; Caching keeps downloads per version on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private static readonly Dictionary<string, string> TypeByExtension = new(StringComparer.OrdinalIgnoreCase)
        {
            [".prefab"] = "UnityEngine.GameObject", [".mat"] = "UnityEngine.Material", [".png"] = "UnityEngine.Texture2D", [".jpg"] = "UnityEngine.Texture2D",
            [".tga"] = "UnityEngine.Texture2D", [".psd"] = "UnityEngine.Texture2D", [".wav"] = "UnityEngine.AudioClip", [".mp3"] = "UnityEngine.AudioClip",
            [".ogg"] = "UnityEngine.AudioClip", [".shader"] = "UnityEngine.Shader", [".shadervariants"] = "UnityEngine.ShaderVariantCollection",
            [".anim"] = "UnityEngine.AnimationClip", [".txt"] = "UnityEngine.TextAsset", [".json"] = "UnityEngine.TextAsset", [".bytes"] = "UnityEngine.TextAsset",
        };

        private string[] assetNames = Array.Empty<string>();
        private readonly Dictionary<string, string> data = new Dictionary<string, string>();

        public bool isStreamedSceneAssetBundle { get; private set; }

        /// <summary>The bundle described by these bytes: JSON {"name": ..., "assets": [...], "data": {path: fields}, "scenes": bool}; other bytes make an empty bundle named after the file.</summary>
        internal static AssetBundle FromBytes(byte[] data, string source)
        {
            string fileName = source == null ? "" : Path.GetFileName(source.Split('?')[0]);
            var bundle = new AssetBundle { name = fileName };
            try
            {
                using JsonDocument doc = JsonDocument.Parse(Encoding.UTF8.GetString(data ?? Array.Empty<byte>()));
                JsonElement root = doc.RootElement;
                if (root.TryGetProperty("name", out JsonElement n) && n.ValueKind == JsonValueKind.String) bundle.name = n.GetString();
                if (root.TryGetProperty("assets", out JsonElement a) && a.ValueKind == JsonValueKind.Array)
                    bundle.assetNames = a.EnumerateArray().Select(x => x.GetString().ToLowerInvariant()).ToArray();
                if (root.TryGetProperty("data", out JsonElement d) && d.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty entry in d.EnumerateObject()) bundle.data[entry.Name.ToLowerInvariant()] = entry.Value.GetRawText();
                if (root.TryGetProperty("scenes", out JsonElement s)) bundle.isStreamedSceneAssetBundle = s.ValueKind == JsonValueKind.True;
            }
            catch (Exception e) when (e is JsonException or InvalidOperationException or ArgumentException) { }
            if (loaded.Any(b => b.name == bundle.name))
            {
                Debug.LogError("The AssetBundle '" + source + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            loaded.Add(bundle);
            return bundle;
        }

        public string[] GetAllAssetNames() => (string[])assetNames.Clone();

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        /// <summary>
        /// The name is never checked against the bundle's asset list, so any name yields an asset
        /// here; Unity returns null for an asset the bundle does not hold.
        /// </summary>
        public Object LoadAsset(string name, Type type) =>
            typeof(ScriptableObject).IsAssignableFrom(type) && data.TryGetValue(name.ToLowerInvariant(), out string fields)
                ? Resources.Data(this.name + "::" + name.ToLowerInvariant(), type, Path.GetFileNameWithoutExtension(name), fields)
                : Engine.Placeholders.Asset(this.name + "::" + name.ToLowerInvariant(), type);

        public Object[] LoadAllAssets() => assetNames.Select(a => LoadAsset(a, AssetType(a))).Where(o => o != null).ToArray();
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets().OfType<T>().ToArray();

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest { all = LoadAllAssets() };
            Engine.Loop.Post(request.Complete);
            return request;
        }

        private static Type AssetType(string assetName) =>
            TypeByExtension.TryGetValue(Path.GetExtension(assetName), out string typeName) ? typeof(Object).Assembly.GetType(typeName) ?? typeof(Object) : typeof(Object);

        /// <summary>
        /// The argument is ignored: only the bundle is dropped, whereas Unity's Unload(true) also
        /// destroys the assets already loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            isDestroyed = true;
        }

        internal static void UnloadAll() => loaded.Clear();
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object[] all = Array.Empty<Object>();
        public Object[] allAssets => all;
    }

    /// <summary>Unity's download cache: bundles fetched with WWW.LoadFromCacheOrDownload, kept per name and version under persistentDataPath.</summary>
    public static class Caching
    {
        private static string Dir(string nameOrUrl) => Path.Combine(Application.persistentDataPath, "UnityCache", Path.GetFileName(nameOrUrl.Split('?')[0]));
        private static string FileFor(string nameOrUrl, int version) => Path.Combine(Dir(nameOrUrl), version + ".bundle");

        public static bool IsVersionCached(string url, int version) => File.Exists(FileFor(url, version));

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            string dir = Dir(assetBundleName);
            if (!Directory.Exists(dir)) return false;
            Directory.Delete(dir, true);
            return true;
        }

        internal static bool TryRead(string url, int version, out byte[] data)
        {
            string file = FileFor(url, version);
            data = File.Exists(file) ? File.ReadAllBytes(file) : null;
            return data != null;
        }

        internal static void Store(string url, int version, byte[] data)
        {
            try
            {
                Directory.CreateDirectory(Dir(url));
                File.WriteAllBytes(FileFor(url, version), data);
            }
            catch (IOException e) { Debug.LogWarning("[Caching] " + e.Message); }
        }
    }
}
