// Stand-in for UnityEngine.PlayerPrefs (Unity engine, not rebuilt): typed key/values kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this one has no DeleteAll.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object Gate = new object();
        private static Dictionary<string, object> values;   // int, float or string

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath) && JsonNode.Parse(File.ReadAllText(FilePath)) is JsonObject root)
                    {
                        Read(root, "ints", n => n.GetValue<int>());
                        Read(root, "floats", n => n.GetValue<float>());
                        Read(root, "strings", n => n.GetValue<string>());
                    }
                }
                catch (Exception e) { Debug.LogWarning("[PlayerPrefs] unreadable " + FilePath + ": " + e.Message); }
                return values;
            }
        }

        private static void Read(JsonObject root, string section, Func<JsonNode, object> convert)
        {
            if (root[section] is not JsonObject obj) return;
            foreach (KeyValuePair<string, JsonNode> pair in obj)
                if (pair.Value != null) values[pair.Key] = convert(pair.Value);
        }

        private static void Set(string key, object value) { lock (Gate) Values[key] = value; }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (Gate) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (Gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (Gate) Values.Remove(key); }

        /// <summary>Writes the values to disk (Unity also does this on quit).</summary>
        public static void Save()
        {
            lock (Gate)
            {
                if (values == null) return;
                var ints = new JsonObject();
                var floats = new JsonObject();
                var strings = new JsonObject();
                foreach (KeyValuePair<string, object> pair in values)
                {
                    switch (pair.Value)
                    {
                        case int i: ints[pair.Key] = i; break;
                        case float f: floats[pair.Key] = float.IsFinite(f) ? f : 0f; break;
                        case string s: strings[pair.Key] = s; break;
                    }
                }
                var root = new JsonObject { ["ints"] = ints, ["floats"] = floats, ["strings"] = strings };
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(tmp, FilePath, true);
            }
        }

        /// <summary>Forgets unsaved values; the next access reads the file again.</summary>
        internal static void DropCache() { lock (Gate) values = null; }
    }
}
