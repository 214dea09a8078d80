/*
 * Keeps two static registries: Unity objects cached under string keys, and asset bundles
 * registered under their bundle name. Bundles are downloaded by a coroutine started on
 * CoroutineManager, which polls the WWW request and reports progress. It then either reports the
 * error or, depending on the post-load action, registers the bundle and caches its assets. After
 * that it notifies the callback, EventManager listeners and the static events, in that order.
 * Unloading a bundle can also drop cached objects whose keys come from its asset paths.
 */
using System;
using System.Collections.Generic;
using Pellabex.Parzival.Coroutines;
using System.Collections;
using System.IO;
using System.Linq;
using Pellabex.Parzival.Event;
using UnityEngine;

namespace Pellabex.Parzival.Assets
{
    /// <summary>
    /// loadTime is the real time in seconds from the coroutine's start to completion, including any
    /// asynchronous asset loading.
    /// </summary>
    public delegate void AssetBundleLoadedEventHandler(AssetBundle assetBundle, float loadTime);
    public delegate void AssetBundleLoadErrorEventHandler(string uri, string error);
    
    public static class AssetManager
    {
        private static readonly Dictionary<string, UnityEngine.Object> _objects = new Dictionary<string, UnityEngine.Object>();
        private static readonly Dictionary<string, AssetBundle> _assetBundles = new Dictionary<string, AssetBundle>();
        
        public const string EventAssetBundleLoaded = "AssetManager.AssetBundleLoaded";
        public const string EventAssetBundleLoadError = "AssetManager.AssetBundleLoadError";
        public static event AssetBundleLoadedEventHandler AssetBundleLoaded;
        public static event AssetBundleLoadErrorEventHandler AssetBundleLoadError;
        
        /// <summary>
        /// When the key is held by a Texture2D and a Sprite arrives, the sprite is stored under key
        /// + "_sprite" so both survive. Caching an "icon" texture and then an "icon" sprite leaves
        /// the keys "icon" and "icon_sprite". Any other collision replaces the entry. The return
        /// value is the cache size after storing.
        /// </summary>
        public static int CacheObject(string key, UnityEngine.Object _object)
        {
            if (_objects.ContainsKey(key))
            {
                if (_objects[key] is Texture2D && _object is Sprite)
                {
                    key = $"{key}_sprite";
                }
                else
                {
                    LogWarning($"[AssetManager.CacheObject] overriding object {key}");
                }
            }
            
            _objects[key] = _object;

            return _objects.Count;
        }

        public static bool UncacheObject(string key)
        {
            if (!_objects.ContainsKey(key))
            {
                LogWarning($"[AssetManager.UncacheObject] missing object with key {key}");
                return false;
            }

            _objects.Remove(key);

            return true;
        }

        public static bool UncacheObject(UnityEngine.Object obj)
        {
            if (!_objects.ContainsValue(obj))
            {
                LogWarning($"[AssetManager.UncacheObject] missing object with name {obj.name}");
                return false;
            }

            // If the same object is cached under several keys, only the first one found is
            // removed.
            var key = _objects.FirstOrDefault(item => item.Value == obj).Key;
            
            return UncacheObject(key);
        }

        public static bool HasObject(string key)
        {
            return _objects.ContainsKey(key);
        }

        public static bool HasObject<T>(string key)
        {
            return _objects.ContainsKey(key) && _objects[key] is T;
        }
        
        public static UnityEngine.Object GetObject(string key)
        {
            return GetObject<UnityEngine.Object>(key);
        }

        /// <summary>
        /// The cast uses as, so an entry of a different type also yields null.
        /// </summary>
        public static T GetObject<T>(string key) where T : UnityEngine.Object
        {
            if (_objects.ContainsKey(key))
            {
                return _objects[key] as T;
            }
            
            LogWarning($"[AssetManager.Get] object {key} is not cached");
            
            return null;
        }

        /// <summary>
        /// Downloads directly, with no version; the other overload goes through
        /// LoadFromCacheOrDownload.
        /// </summary>
        public static Coroutine LoadAssetBundle(string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
        {
            return CoroutineManager.Instance.StartExternalCoroutine(LoadAssetBundleInternal(uri, postLoadActionType, callback, progressCallback));
        }
        
        public static Coroutine LoadAssetBundle(string uri, PostLoadAssetBundleActionType postLoadActionType, int version, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
        {
            return CoroutineManager.Instance.StartExternalCoroutine(LoadAssetBundleInternal(uri, postLoadActionType, callback, progressCallback, version));
        }
        
        private static IEnumerator LoadAssetBundleInternal(string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null, int version = -1)
        {
            Log($"[AssetManager.LoadAssetBundleInternal] uri {uri}");
            
            var loadStartTime = UnityEngine.Time.unscaledTime;
            
            WWW www;
            // -1 marks "no version", so passing -1 to the versioned overload also downloads
            // directly.
            if (version == -1)
            {
                www = new WWW(uri);
            }
            else
            {
                www = WWW.LoadFromCacheOrDownload(uri, version);
            }
            
            // Progress is reported every 0.1 real seconds while the request is unfinished. A
            // request that is already done reports nothing, and completion itself is not reported
            // here.
            while (!www.isDone)
            {
                progressCallback?.Invoke(www, www.progress);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        
            if (!string.IsNullOrEmpty(www.error))
            {
                // On error the callback receives a null bundle, and nothing is registered or
                // cached.
                callback?.Invoke(www, null);
                
                EventManager.Dispatch(null, EventAssetBundleLoadError, uri, www.error);
                
                if (AssetBundleLoadError != null)
                {
                    AssetBundleLoadError(uri, www.error);
                }
            }
            else
            {
                var assetBundle = www.assetBundle;

                // With the Default action this load registers and caches nothing, so
                // GetAssetBundle and LoadFromBundleAndPath cannot see the bundle; it reaches
                // callers only through the callback and the events.
                if (postLoadActionType != PostLoadAssetBundleActionType.Default)
                {
                    if (_assetBundles.ContainsKey(assetBundle.name))
                    {
                        LogWarning($"AssetManager.LoadAssetBundleInternal overriding asset bundle {assetBundle.name}");
                    }
                    
                    // A bundle with the same name replaces the earlier entry, and the earlier
                    // bundle is not unloaded here.
                    _assetBundles[assetBundle.name] = assetBundle;

                    // This loop only logs the key each asset maps to; it stores nothing.
                    var assetNames = assetBundle.GetAllAssetNames();
                    foreach (var assetName in assetNames)
                    {
                        var assetKey = Path.GetFileNameWithoutExtension(assetName);
                        if (!string.IsNullOrWhiteSpace(assetKey))
                        {
                            Log($"AssetManager.LoadAssetBundleInternal mapped asset {assetKey} to {assetBundle} bundle");
                        }
                    }
                    
                    switch (postLoadActionType)
                    {
                        // Default cannot reach this switch because of the enclosing check. Cache
                        // registers the bundle without loading any assets.
                        case PostLoadAssetBundleActionType.Default:
                            break;
                        case PostLoadAssetBundleActionType.Cache:
                            break;
                        case PostLoadAssetBundleActionType.CacheAndLoadAll:
                            // Scene bundles are skipped. Other bundles load every asset at once
                            // and cache each one under its object name, so assets with the same
                            // name collide as described in CacheObject.
                            if (!assetBundle.isStreamedSceneAssetBundle)
                            {
                                var assetBundleAssets = assetBundle.LoadAllAssets();
                                foreach (var asset in assetBundleAssets)
                                {
                                    CacheObject(asset.name, asset);
                                }
                            }
                            break;
                        case PostLoadAssetBundleActionType.CacheAndLoadAllAsync:
                            if (!assetBundle.isStreamedSceneAssetBundle)
                            {
                                var loadAllAssetBundleAssetAsyncRequest = assetBundle.LoadAllAssetsAsync();

                                // The coroutine waits for the asynchronous load, so the callback
                                // and events fire only after the assets are cached.
                                yield return loadAllAssetBundleAssetAsyncRequest;

                                var assetBundleAssets = loadAllAssetBundleAssetAsyncRequest.allAssets;
                                foreach (var asset in assetBundleAssets)
                                {
                                    CacheObject(asset.name, asset);
                                }
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(postLoadActionType), postLoadActionType, null);
                    }
                }
                
                callback?.Invoke(www, assetBundle);
                
                EventManager.Dispatch(null, EventAssetBundleLoaded, assetBundle, null);
                
                if (AssetBundleLoaded != null)
                {
                    AssetBundleLoaded(assetBundle, UnityEngine.Time.unscaledTime - loadStartTime);
                }
            }
        }
        
        /// <summary>
        /// Returns false when the name is not registered. With unloadAllLoadedObjects true, cache
        /// keys are taken from each asset path's file name without extension, and matching entries
        /// are removed. For example, "assets/outpost/vfx/prefabs/fire/fire.prefab" gives "fire".
        /// With false, cached objects stay in the cache.
        /// </summary>
        public static bool UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
        {
            if (!_assetBundles.ContainsKey(assetBundleName))
            {
                LogWarning($"[AssetManager.UnloadAssetBundle] asset bundle {assetBundleName} is not cached");
                return false;
            }

            var assetBundle = _assetBundles[assetBundleName];

            if (unloadAllLoadedObjects)
            {
                var assetNames = assetBundle.GetAllAssetNames();
                foreach (var assetName in assetNames)
                {
                    var assetKey = Path.GetFileNameWithoutExtension(assetName);
                    if (string.IsNullOrWhiteSpace(assetKey))
                    {
                        continue;
                    }

                    if (_objects.ContainsKey(assetKey))
                    {
                        _objects.Remove(assetKey);
                    }
                }
            }

            assetBundle.Unload(unloadAllLoadedObjects);
            _assetBundles.Remove(assetBundleName);

            return true;
        }

        public static bool UnloadAssetBundle(AssetBundle assetBundle, bool unloadAllLoadedObjects)
        {
            return UnloadAssetBundle(assetBundle.name, unloadAllLoadedObjects);
        }

        public static AssetBundle GetAssetBundle(string assetBundleName)
        {
            if (_assetBundles.ContainsKey(assetBundleName))
            {
                return _assetBundles[assetBundleName];
            }

            LogWarning($"[AssetManager.GetAssetBundle] asset bundle {assetBundleName} is not cached");
            return null;
        }
        
        public static void Log(object message)
        {
        }
    
        public static void LogWarning(object message)
        {
        }
    
        public static void LogError(object message)
        {
        }
        
        /// <summary>
        /// Works only for bundles registered by a non-Default load. path is the full asset path
        /// inside the bundle, and a bundle that is not registered gives null instead of throwing.
        /// </summary>
        public static T LoadFromBundleAndPath<T>(string bundle, string path) where T : UnityEngine.Object
        {
            AssetBundle assetBundle = GetAssetBundle(bundle);
            return assetBundle == null ? null : assetBundle.LoadAsset<T>(path);
        }

        public static GameObject LoadFromBundleAndPath(string bundle, string path)
        {
            return LoadFromBundleAndPath<GameObject>(bundle, path);
        }

        /// <summary>
        /// The bundle must be registered; otherwise GetAssetBundle returns null and this call
        /// throws NullReferenceException.
        /// </summary>
        public static string[] GetAssetPathsForBundle(string bundle)
        {
            return GetAssetBundle(bundle).GetAllAssetNames();
        }
    }
}
