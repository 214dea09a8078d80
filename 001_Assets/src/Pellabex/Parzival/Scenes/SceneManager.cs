/*
 * Wraps Unity's scene manager. Init forwards Unity's loaded, unloaded and active-scene-changed
 * notifications both as string-named EventManager events and as the C# events below. The async
 * load and unload methods run coroutines on CoroutineManager that poll the operation each frame,
 * report progress and then call a completion callback. Enable and disable switch a scene's root
 * objects on or off, and GetComponentInScene searches those roots. An int argument means a build
 * index when loading but a loaded-scene position elsewhere.
 */
namespace Pellabex.Parzival.Scenes
{
    using global::System;
    using global::System.Collections;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

    public delegate void SceneLoadedEventHandler(Scene scene);

    public delegate void SceneUnloadedEventHandler(Scene scene);
    
    public delegate void ActiveSceneChangedEventHandler(Scene sourceScene, Scene targetScene);

    public static class SceneManager
    {
        public const string EventSceneLoaded = "SceneManager.SceneLoaded";
        public const string EventSceneUnloaded = "SceneManager.SceneUnloaded";
        public const string EventActiveSceneChanged = "SceneManager.ActiveSceneChanged";
        
        public static event SceneLoadedEventHandler SceneLoaded;
        public static event SceneUnloadedEventHandler SceneUnloaded;
        public static event ActiveSceneChangedEventHandler ActiveSceneChanged;

        /// <summary>
        /// Call once. Each call adds the handlers again, so every Unity notification would be
        /// forwarded once per call.
        /// </summary>
        public static void Init()
        {
            UnitySceneManager.sceneLoaded += UnitySceneManagerOnSceneLoaded;
            UnitySceneManager.sceneUnloaded += UnitySceneManagerOnSceneUnloaded;
            UnitySceneManager.activeSceneChanged += UnitySceneManagerOnActiveSceneChanged;
        }

        #region LOAD SCENE ASYNC

        public static Coroutine LoadSceneAsync(int sceneIndex, LoadSceneMode loadSceneMode, bool allowSceneActivation, Action<Scene> callback, Action<float, AsyncOperation> progressCallback = null)
        {
            return Coroutines.CoroutineManager.Instance.StartExternalCoroutine(LoadSceneAsyncInternal(sceneIndex, loadSceneMode, allowSceneActivation, callback, progressCallback));
        }

        public static Coroutine LoadSceneAsync(string sceneName, LoadSceneMode loadSceneMode, bool allowSceneActivation, Action<Scene> callback, Action<float, AsyncOperation> progressCallback = null)
        {
            return Coroutines.CoroutineManager.Instance.StartExternalCoroutine(LoadSceneAsyncInternal(sceneName, loadSceneMode, allowSceneActivation, callback, progressCallback));
        }

        private static IEnumerator LoadSceneAsyncInternal(int sceneIndex, LoadSceneMode loadSceneMode, bool allowSceneActivation, Action<Scene> callback, Action<float, AsyncOperation> progressCallback = null)
        {
            // With allowSceneActivation false, Unity holds progress at 0.9 and keeps isDone false
            // until the flag is set to true. progressCallback receives the AsyncOperation so the
            // caller can set it.
            var asyncOperation = UnitySceneManager.LoadSceneAsync(sceneIndex, loadSceneMode);
            asyncOperation.allowSceneActivation = allowSceneActivation;

            while (!asyncOperation.isDone)
            {
                if (progressCallback != null)
                {
                    progressCallback(asyncOperation.progress, asyncOperation);
                }

                // One poll per frame end. progressCallback runs before each yield, so it never
                // sees the value reached once isDone is true.
                yield return new WaitForEndOfFrame();
            }

            // callback is invoked without a null check, so it must be supplied. The scene is
            // looked up by build index after loading.
            callback(UnitySceneManager.GetSceneByBuildIndex(sceneIndex));
        }

        private static IEnumerator LoadSceneAsyncInternal(string sceneName, LoadSceneMode loadSceneMode, bool allowSceneActivation, Action<Scene> callback, Action<float, AsyncOperation> progressCallback = null)
        {
            {
                var asyncOperation = UnitySceneManager.LoadSceneAsync(sceneName, loadSceneMode);
                asyncOperation.allowSceneActivation = allowSceneActivation;

                while (!asyncOperation.isDone)
                {
                    if (progressCallback != null)
                    {
                        progressCallback(asyncOperation.progress, asyncOperation);
                    }

                    yield return new WaitForEndOfFrame();
                }
            }

            // With several loaded scenes of this name, GetSceneByName returns the first of them.
            callback(UnitySceneManager.GetSceneByName(sceneName));
        }

        #endregion

        public static Coroutine UnloadSceneAsync(Scene scene, Action<Scene> callback, Action<float, Scene> progressCallback = null)
        {
            // An invalid scene gets a warning and null instead of a coroutine, and callback is
            // never called.
            if (scene.IsValid())
            {
                return Coroutines.CoroutineManager.Instance.StartExternalCoroutine(UnloadSceneAsyncInternal(scene, callback, progressCallback));
            }

            Debug.LogWarning(string.Format("[SceneManager.UnloadSceneAsync] invalid scene with name {0}", scene.name));
            return null;
        }

        public static Coroutine UnloadSceneAsync(int sceneIndex, Action<Scene> callback, Action<float, Scene> progressCallback = null)
        {
            // Here the index is a position in the loaded-scene list (GetSceneAt), not a build
            // index as in LoadSceneAsync. With 2 loaded scenes, only 0 and 1 pass.
            if (sceneIndex < UnitySceneManager.sceneCount)
            {
                var scene = UnitySceneManager.GetSceneAt(sceneIndex);
                return UnloadSceneAsync(scene, callback, progressCallback);
            }

            Debug.LogWarning(string.Format("[SceneManager.UnloadSceneAsync] missing scene with index {0}", sceneIndex));
            return null;
        }

        public static Coroutine UnloadSceneAsync(string sceneName, Action<Scene> callback, Action<float, Scene> progressCallback = null)
        {
            var scene = UnitySceneManager.GetSceneByName(sceneName);
            if (scene.IsValid())
            {
                return UnloadSceneAsync(scene, callback, progressCallback);
            }

            Debug.LogWarning(string.Format("[SceneManager.UnloadSceneAsync] missing scene with name {0}", sceneName));
            return null;
        }

        private static IEnumerator UnloadSceneAsyncInternal(Scene scene, Action<Scene> callback, Action<float, Scene> progressCallback = null)
        {
            var asyncOperation = UnitySceneManager.UnloadSceneAsync(scene);

            while (!asyncOperation.isDone)
            {
                if (progressCallback != null)
                {
                    // Unlike loading, the progress callback receives the scene rather than the
                    // AsyncOperation.
                    progressCallback(asyncOperation.progress, scene);
                }

                yield return new WaitForEndOfFrame();
            }

            callback(scene);
        }

        private static void UnitySceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // EventManager listeners run before subscribers of the C# event, and the check below
            // skips the event when nobody has subscribed.
            Event.EventManager.Dispatch(null, EventSceneLoaded, scene);
            if (SceneLoaded == null)
            {
                return;
            }
            
            SceneLoaded(scene);
        }
        
        private static void UnitySceneManagerOnSceneUnloaded(Scene scene)
        {
            Event.EventManager.Dispatch(null, EventSceneUnloaded, scene);

            if (SceneUnloaded == null)
            {
                return;
            }
            
            SceneUnloaded(scene);
        }
        
        private static void UnitySceneManagerOnActiveSceneChanged(Scene sourceScene, Scene targetScene)
        {
            Event.EventManager.Dispatch(null, EventActiveSceneChanged, sourceScene, targetScene);

            if (ActiveSceneChanged == null)
            {
                return;
            }
            
            ActiveSceneChanged(sourceScene, targetScene);
        }
        
        public static void DisableScene(Scene scene)
        {
            if (scene.IsValid())
            {
                var gameObjects = scene.GetRootGameObjects();

                foreach (var gameObject in gameObjects)
                {
                    // Skips entries that are null or already destroyed; destroyed Unity objects
                    // compare equal to null through Unity's overloaded equality.
                    if(gameObject != null && !gameObject.Equals(null))
                    {
                        // Children of an inactive root are inactive in the hierarchy too. The
                        // previous state is not stored, so EnableScene later activates every root,
                        // including ones that were inactive before.
                        gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                Debug.LogWarning(string.Format("[SceneManager.DisableScene] invalid scene with name {0}", scene.name));
            }
        }
		
        public static void DisableScene(int sceneIndex)
        {
            if (sceneIndex < UnitySceneManager.sceneCount)
            {
                var scene = UnitySceneManager.GetSceneAt(sceneIndex);
                DisableScene(scene);
            }
            else
            {
                Debug.LogWarning(string.Format("[SceneManager.DisableScene] missing scene with index {0}", sceneIndex));
            }
        }
		
        public static void DisableScene(string sceneName)
        {
            // No validity check here; DisableScene(Scene) logs the warning for an unknown name.
            var scene = UnitySceneManager.GetSceneByName(sceneName);
            DisableScene(scene);
        }
		
        public static void EnableScene(Scene scene)
        {
            if (scene.IsValid())
            {
                var gameObjects = scene.GetRootGameObjects();

                foreach (var gameObject in gameObjects)
                {
                    if(gameObject != null && !gameObject.Equals(null))
                    {
                        gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                Debug.LogWarning(string.Format("[SceneManager.EnableScene] invalid scene with name {0}", scene.name));
            }
        }

        public static void EnableScene(int sceneIndex)
        {
            if (sceneIndex < UnitySceneManager.sceneCount)
            {
                var scene = UnitySceneManager.GetSceneAt(sceneIndex);
                EnableScene(scene);
            }
            else
            {
                Debug.LogWarning(string.Format("[SceneManager.EnableScene] missing scene with index {0}", sceneIndex));
            }
        }
		
        public static void EnableScene(string sceneName)
        {
            var scene = UnitySceneManager.GetSceneByName(sceneName);
            EnableScene(scene);
        }

        public static T GetComponentInScene<T>(string sceneName) where T : Component
        {
            var scene = UnitySceneManager.GetSceneByName(sceneName);
            var gameObjects = scene.GetRootGameObjects();

            foreach (var gameObject in gameObjects)
            {
                // Only root objects are checked, each with GetComponent, so components on child
                // objects are not found. The first root in Unity's root order wins.
                Component component = gameObject.GetComponent(typeof(T));
                if (component != null)
                {
                    return component as T;
                }
            }

            // Returns null when no root carries a T.
            return null;
        }
    }
}
