
using System;
using System.IO;

using UnityEngine;

namespace Pellabex.Parzival.Persistence
{
    /// <summary>
    /// Stores objects as JSON strings in PlayerPrefs, and reads and writes text files.
    /// </summary>
    public static class PersistenceManager
    {
        public static bool SetObject(string key, object obj)
        {
            // IsSerializable needs the [Serializable] attribute on the type. If it is missing,
            // nothing is written and the result is false. A null obj throws here.
            if (!obj.GetType().IsSerializable)
            {
                Debug.LogWarning(string.Format("[PersistenceManager.SaveObject] object with key {0} is not serializable", key));
                return false;
            }

            PlayerPrefs.SetString(key, JsonUtility.ToJson(obj));
            // The data is flushed to disk straight away.
            PlayerPrefs.Save();

            return true;
        }

        // NOTE: JsonUtility cannot serialize top-level arrays or collections, or most other complex non-supported types
        public static T GetObject<T>(string key)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                // A missing key gives null for reference types and a zero-valued struct for value
                // types.
                return default(T);
            }

            // NOTE: GetString would throw errors in editor when key didn't exist despite null check
            string value = PlayerPrefs.GetString(key, string.Empty);

            // NOTE: stops occasional JsonUtility complaining about empty string when invalid data is persisted
            return !string.IsNullOrWhiteSpace(value) ? JsonUtility.FromJson<T>(value) : default(T);
        }

        // NOTE: JsonUtility cannot serialize top-level arrays or collections, or most other complex non-supported types
        public static object GetObject(string key, Type type)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return null;
            }

            // NOTE: GetString would throw errors in editor when key didn't exist despite null check
            string value = PlayerPrefs.GetString(key, string.Empty);

            // NOTE: stops occasional JsonUtility complaining about empty string when invalid data is persisted
            return !string.IsNullOrWhiteSpace(value) ? JsonUtility.FromJson(value, type) : null;
        }

        // Enumerating project files is just not feasible; for builds the player archive files or the asset bundles should be used
        public static string GetProjectFileUri(string filePath)
        {
            return string.Format("file://{0}/{1}", Application.dataPath, filePath);
        }

        // Asset bundles in persistent data should be enumerable; other project files would need an enumerable persistence mechanism, think executable compression or uncompressed/encrypted archive files
        public static string GetSystemFileUri(string filePath)
        {
            // Unlike GetProjectFileUri, this is a plain path under persistentDataPath with no
            // scheme.
            return string.Format("{0}/{1}", Application.persistentDataPath, filePath);
        }

        public static bool SaveTextToFile(string filePath, string content)
        {
            try
            {
                string filePathParentDir = Path.GetDirectoryName(filePath);

                if (!Directory.Exists(filePathParentDir))
                {
                    Directory.CreateDirectory(filePathParentDir);
                }

                // An existing file is overwritten. Any exception is logged and reported as false.
                File.WriteAllText(filePath, content);

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[PersistenceManager.SaveTextToFile] exception {0}", e.Message));
                return false;
            }
        }

        public static string ReadTextFromFile(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[PersistenceManager.ReadTextFromFile] exception {0}", e.Message));
                // Any failure gives an empty string, so callers cannot tell a missing file from an
                // empty one.
                return string.Empty;
            }
        }
    }
}
