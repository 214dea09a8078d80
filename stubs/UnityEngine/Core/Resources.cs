// Stand-in for UnityEngine.Resources (Unity engine, not rebuilt): data assets read from <app>/Resources (path.json, .txt, .bytes); art answers a blank placeholder.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".yaml", ".md" };

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string file = Path.Combine(Root, path ?? "");
            string json = file + ".json";

            if (typeof(TextAsset).IsAssignableFrom(type) || (type == typeof(Object) && DataType(json) == null))
            {
                string found = TextExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
                if (found != null) return new TextAsset(File.ReadAllBytes(found)) { name = Path.GetFileName(path) };
                if (type != typeof(Object)) return null;
            }
            if (type == typeof(Object) && DataType(json) is Type dataType) type = dataType;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(json)) return Data(path, type, Path.GetFileName(path), File.ReadAllText(json));
            return Engine.Placeholders.Asset(path, type);
        }

        /// <summary>The data asset (ScriptableObject) at that path, its fields read from the JSON (here or in an asset bundle).</summary>
        internal static Object Data(string path, Type type, string name, string json)
        {
            if (Engine.Placeholders.Cached(path, type) is Object same) return same;   // Unity hands out one asset per path
            var so = (ScriptableObject)Engine.Cloner.NewInstance(type);
            so.name = name;
            Engine.Serialized.ApplyDefaults(so);
            JsonUtility.FromJsonOverwrite(json, so);
            Engine.LifeCycle.ScriptableObjectCreated(so);
            return Engine.Placeholders.Remember(path, type, so);
        }

        /// <summary>The ScriptableObject type of a data file for an untyped load: its "$type" entry, else the type named as the file.</summary>
        private static Type DataType(string jsonFile)
        {
            if (!File.Exists(jsonFile)) return null;
            string typeName = Path.GetFileNameWithoutExtension(jsonFile);
            try
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(jsonFile));
                if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("$type", out JsonElement t)) typeName = t.GetString();
            }
            catch (JsonException) { return null; }
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
                .FirstOrDefault(x => typeof(ScriptableObject).IsAssignableFrom(x) && !x.IsAbstract && (x.FullName == typeName || x.Name == typeName));
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        /// <summary>The data assets in that folder (art folders hold nothing here).</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path ?? "");
            // A path that names a file rather than a folder gives an empty array here, while Unity
            // returns that single asset.
            if (!Directory.Exists(dir)) return Array.Empty<Object>();
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => TextExtensions.Contains(Path.GetExtension(f)))
                .Select(f => Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/'))
                .Distinct().OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => Load(p, systemTypeInstance))
                .Where(o => o != null && systemTypeInstance.IsInstanceOfType(o)).ToArray();
        }

        /// <summary>Loads like Load; the request completes on the next frame.</summary>
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is read synchronously inside this call and only the completion waits for
            // the next frame, while Unity loads in the background.
            var request = new ResourceRequest { loaded = Load(path, type) };
            Engine.Loop.Post(request.Complete);
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here and the operation only completes on the next frame, while
            // Unity frees the assets that are no longer referenced.
            var op = new AsyncOperation();
            Engine.Loop.Post(op.Complete);
            return op;
        }
    }
}
