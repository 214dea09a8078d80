/*
 * Extension methods that let AssetManager calls be written on a cache key, a Unity object, a
 * bundle URI or name, or an AssetBundle. Each one forwards its arguments unchanged to the matching
 * static AssetManager method and returns that result. Caching, lookup, loading and unloading
 * therefore behave exactly as there, including null or false results for keys that are not
 * registered.
 */
using System;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Assets
{
    public static class AssetExtensionMethods
    {
        /// <summary>
        /// Returns the number of cached objects after storing. The key is stored with a "_sprite"
        /// suffix when a Texture2D already holds it and obj is a Sprite.
        /// </summary>
        public static int AssetCacheObject(this UnityEngine.Object obj, string key)
        {
            return AssetManager.CacheObject(key, obj);
        }
        
        public static bool AssetUncacheObject(this string key)
        {
            return AssetManager.UncacheObject(key);
        }

        public static bool AssetUncacheObject(this UnityEngine.Object obj)
        {
            return AssetManager.UncacheObject(obj);
        }
        
        public static bool AssetHasObject(this string key)
        {
            return AssetManager.HasObject(key);
        }

        public static bool AssetHasObject<T>(this string key)
        {
            return AssetManager.HasObject<T>(key);
        }

        public static T AssetGetObject<T>(this string key) where T : UnityEngine.Object
        {
            return AssetManager.GetObject<T>(key);
        }
        
        public static Coroutine AssetLoadAssetBundle(this string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
        {
            return AssetManager.LoadAssetBundle(uri, postLoadActionType, callback, progressCallback);
        }

        /// <summary>
        /// The version is passed on to the cached-download path; the overload without a version
        /// downloads directly.
        /// </summary>
        public static Coroutine AssetLoadAssetBundle(this string uri, PostLoadAssetBundleActionType postLoadActionType, int version, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
        {
            return AssetManager.LoadAssetBundle(uri, postLoadActionType, version, callback, progressCallback);
        }
        
        public static bool AssetUnloadAssetBundle(this string assetBundleName, bool unloadAllLoadedObjects)
        {
            return AssetManager.UnloadAssetBundle(assetBundleName, unloadAllLoadedObjects);
        }
        
        public static bool AssetUnloadAssetBundle(this AssetBundle assetBundle, bool unloadAllLoadedObjects)
        {
            return AssetManager.UnloadAssetBundle(assetBundle, unloadAllLoadedObjects);
        }

        public static AssetBundle AssetGetAssetBundle(this string assetBundleName)
        {
            return AssetManager.GetAssetBundle(assetBundleName);
        }
    }
}
