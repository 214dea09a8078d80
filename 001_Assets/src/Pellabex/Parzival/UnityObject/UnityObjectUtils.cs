using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Parzival.UnityObject
{
    /// <summary>
    /// Loading and instantiating of Unity objects: prefabs from Resources, instances with a wanted component,
    /// raw files over HTTP. The Instantiate* methods are extensions too, so a caller may write either
    /// UnityObjectUtils.InstantiateGameObject(prefab, ...) or prefab.InstantiateGameObject(...).
    /// </summary>
    public static class UnityObjectUtils
    {
        // Private properties //////////////////////////////////////////////////////////////////////////////////////////

        private static readonly Dictionary<string, Object> cachedPrefabs = new Dictionary<string, Object>();

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Loads a prefab (or any asset) from a Resources path. Logs an error when it is missing unless told not to.
        /// </summary>
        public static T LoadPrefab<T>(string path, bool logMissing = true) where T : Object
        {
            // Resources.Load returns null both when the path is missing and when the asset there
            // is not a T.
            var prefab = Resources.Load<T>(path);
            // Pass logMissing false for assets that are allowed to be absent.
            if (prefab == null && logMissing)
            {
                Debug.LogError($"[UnityObjectUtils.LoadPrefab] missing prefab {path} of type {typeof(T).Name}");
            }

            return prefab;
        }

        /// <summary>
        /// Instantiates the prefab under parent, names the instance, and returns it.
        /// </summary>
        public static GameObject InstantiateGameObject(this GameObject prefab, string name, Transform parent = null,
            bool worldPositionStays = true)
        {
            if (prefab == null)
            {
                Debug.LogError($"[UnityObjectUtils.InstantiateGameObject] missing prefab for {name}");
                return null;
            }

            // With no parent, the plain overload places the instance at the scene root with the
            // prefab's own pose. In that case worldPositionStays has no effect.
            var instance = parent != null
                ? Object.Instantiate(prefab, parent, worldPositionStays)
                : Object.Instantiate(prefab);
            // This replaces the "(Clone)" suffix Unity gives instances.
            instance.name = name;

            return instance;
        }

        /// <summary>
        /// Instantiates the prefab under parent, names the instance, and returns its component T
        /// (added when the prefab does not carry one).
        /// </summary>
        public static T InstantiateGameObjectWithComponent<T>(this GameObject prefab, string name,
            Transform parent = null, bool worldPositionStays = true) where T : Component
        {
            var instance = InstantiateGameObject(prefab, name, parent, worldPositionStays);
            if (instance == null)
            {
                return null;
            }

            // T is added only when missing, so a T already on the prefab keeps its serialized
            // values.
            var component = instance.GetComponent<T>();
            if (component == null)
            {
                component = instance.AddComponent<T>();
            }

            return component;
        }

        /// <summary>
        /// Loads the prefab at a Resources path (kept for the next call when cachePrefab is set), then instantiates it
        /// as above.
        /// </summary>
        public static T InstantiateGameObjectWithComponent<T>(string path, string name, Transform parent,
            bool worldPositionStays, bool cachePrefab) where T : Component
        {
            GameObject prefab;
            // Unity's null check drops entries whose asset has since been unloaded or destroyed,
            // so those are loaded again. Only GameObjects are ever stored, so the cast below
            // holds.
            if (cachedPrefabs.TryGetValue(path, out var cachedPrefab) && cachedPrefab != null)
            {
                prefab = (GameObject) cachedPrefab;
            }
            else
            {
                prefab = LoadPrefab<GameObject>(path);
                // A failed load is never cached, so later calls retry it and log the error again.
                if (cachePrefab && prefab != null)
                {
                    cachedPrefabs[path] = prefab;
                }
            }

            return InstantiateGameObjectWithComponent<T>(prefab, name, parent, worldPositionStays);
        }

        /// <summary>
        /// Downloads a file with a BestHTTP GET request. The callback gets (true, the response bytes) on success and
        /// (false, the error message) otherwise.
        /// </summary>
        public static HTTPRequest LoadWithBestHTTP(string url, Action<bool, object> callback)
        {
            // new Uri throws on a null or malformed url before any request is sent.
            var request = new HTTPRequest(new Uri(url), HTTPMethods.Get, true, false,
                (finishedRequest, response) => OnLoadWithBestHTTPFinished(url, finishedRequest, response, callback));
            request.Send();

            // The request is returned so the caller keeps a handle on it.
            return request;
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private static void OnLoadWithBestHTTPFinished(string url, HTTPRequest request, HTTPResponse response,
            Action<bool, object> callback)
        {
            // A request that finished but got a non-success status counts as a failure.
            if (request.State == HTTPRequestStates.Finished && response != null && response.IsSuccess)
            {
                // The object is the response bytes here and a string message on failure, so check
                // the bool before casting.
                callback?.Invoke(true, response.Data);
                return;
            }

            // The message is the exception text if there is one, else the HTTP status, else the
            // request state. For example, a 404 response gives "status 404".
            var message = request.Exception?.Message
                          ?? (response != null ? $"status {response.StatusCode}" : request.State.ToString());
            Debug.LogWarning($"[UnityObjectUtils.LoadWithBestHTTP] {url} failed: {message}");

            callback?.Invoke(false, message);
        }
    }
}
