// Stand-in for UnityEngine.SceneManagement (Unity engine, not rebuilt): scenes built by the builders the host registered; single loads unload the others.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly Engine.SceneData data;
        internal Scene(Engine.SceneData data) { this.data = data; }

        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool IsValid() => data != null;
        /// <summary>
        /// An invalid scene gives an empty array in this stub, while Unity throws an
        /// ArgumentException for a scene that is not valid.
        /// </summary>
        public GameObject[] GetRootGameObjects() => data?.roots.Select(t => t.gameObject).ToArray() ?? Array.Empty<GameObject>();

        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => data?.handle ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => Engine.Scenes.Loaded.Count;

        public static bool SetActiveScene(Scene scene) => Engine.Scenes.SetActive(scene.data);
        public static Scene GetSceneAt(int index) => new Scene(Engine.Scenes.Loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(Engine.Scenes.Loaded.FirstOrDefault(s => s.name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(Engine.Scenes.Loaded.FirstOrDefault(s => s.buildIndex == buildIndex));

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Scenes.Load(Engine.Scenes.Find(sceneBuildIndex), mode, null);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Scenes.Load(Engine.Scenes.Find(sceneName), mode, null);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Scenes.LoadAsync(Engine.Scenes.Find(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Scenes.LoadAsync(Engine.Scenes.Find(sceneName), mode);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.Scenes.UnloadAsync(scene.data);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Engine.Scenes.UnloadAsync(Engine.Scenes.Loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.Scenes.UnloadAsync(Engine.Scenes.Loaded.FirstOrDefault(s => s.name == sceneName));

        internal static void RaiseLoaded(Scene s, LoadSceneMode mode) => Raise(() => sceneLoaded?.Invoke(s, mode));
        internal static void RaiseUnloaded(Scene s) => Raise(() => sceneUnloaded?.Invoke(s));
        internal static void RaiseActiveChanged(Scene a, Scene b) => Raise(() => activeSceneChanged?.Invoke(a, b));
        internal static void ClearHandlers() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

        private static void Raise(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
