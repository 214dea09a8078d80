// Stand-in for Unity's scene management internals (Unity engine, not rebuilt): loaded scenes, their root objects and the builders the host registered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Engine
{
    internal sealed class SceneData
    {
        private static int nextHandle;
        public readonly string name;
        public readonly int buildIndex;
        public readonly int handle = ++nextHandle;
        public readonly List<Transform> roots = new List<Transform>();
        public bool loaded = true;
        public bool building;

        public SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public override string ToString() => name;
    }

    internal sealed class SceneRegistration
    {
        public int buildIndex;
        public string name;
        public Action<Scene> builder;
    }

    internal static class Scenes
    {
        public static readonly List<SceneRegistration> Registered = new List<SceneRegistration>();
        public static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly List<(SceneRegistration reg, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new();
        private static readonly List<(SceneData scene, AsyncOperation op)> pendingUnloads = new();
        private static SceneData active;
        private static SceneData dontDestroyOnLoad;
        private static SceneData building;

        /// <summary>The active scene; an "Untitled" one exists while nothing was loaded, as Unity always has one.</summary>
        public static SceneData Active
        {
            get
            {
                if (active == null || !active.loaded)
                {
                    active = Loaded.FirstOrDefault();
                    if (active == null) { active = new SceneData("Untitled", -1); Loaded.Add(active); }
                }
                return active;
            }
        }

        public static SceneRegistration Find(int buildIndex) => Registered.FirstOrDefault(r => r.buildIndex == buildIndex) ?? Missing(buildIndex.ToString());
        public static SceneRegistration Find(string name) => Registered.FirstOrDefault(r => r.name == name || r.name.EndsWith("/" + name)) ?? Missing(name);

        private static SceneRegistration Missing(string what)
        {
            Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }

        // Roots and membership ////

        public static void AddNewRoot(GameObject go) => AddRoot(go, building ?? Active);

        public static void AddRoot(GameObject go, SceneData scene)
        {
            go.transform.parentTransform = null;
            scene?.roots.Add(go.transform);
            SetSceneRecursive(go, scene);
        }

        public static void Detach(Transform t)
        {
            if (t.parentTransform != null) { t.parentTransform.children.Remove(t); t.parentTransform = null; }
            else t.owner.sceneData?.roots.Remove(t);
        }

        public static void SetSceneRecursive(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            foreach (Transform c in go.transform.children) SetSceneRecursive(c.owner, scene);
        }

        public static List<Transform> RootTransforms(GameObject go) => go.sceneData?.roots;

        public static void MoveRoot(GameObject go, SceneData scene)
        {
            if (scene == null || !scene.loaded || go.transform.parentTransform != null) return;
            Detach(go.transform);
            AddRoot(go, scene);
        }

        public static void MoveToDontDestroyOnLoad(GameObject go)
        {
            dontDestroyOnLoad ??= new SceneData("DontDestroyOnLoad", -1);
            if (go.sceneData != dontDestroyOnLoad) MoveRoot(go, dontDestroyOnLoad);
        }

        /// <summary>Every live object of the loaded scenes (DontDestroyOnLoad included), roots first, depth first.</summary>
        public static IEnumerable<GameObject> AllSceneObjects()
        {
            var scenes = new List<SceneData>(Loaded);
            if (dontDestroyOnLoad != null) scenes.Add(dontDestroyOnLoad);
            var stack = new Stack<Transform>();
            foreach (SceneData s in scenes)
            {
                foreach (Transform root in s.roots.ToArray())
                {
                    stack.Push(root);
                    while (stack.Count > 0)
                    {
                        Transform t = stack.Pop();
                        if (t.owner == null || t.owner.isDestroyed) continue;
                        yield return t.owner;
                        for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
                    }
                }
            }
        }

        // Loading ////

        /// <summary>Queues a load for the start of the next frame, as Unity's LoadScene does.</summary>
        public static void Load(SceneRegistration reg, LoadSceneMode mode, AsyncOperation op)
        {
            if (reg != null) pendingLoads.Add((reg, mode, op));
        }

        public static AsyncOperation LoadAsync(SceneRegistration reg, LoadSceneMode mode)
        {
            if (reg == null) return null;
            var op = new AsyncOperation();
            Load(reg, mode, op);
            return op;
        }

        public static AsyncOperation UnloadAsync(SceneData scene)
        {
            if (scene == null || !scene.loaded || !Loaded.Contains(scene) || Loaded.Count == 1)
            {
                Debug.LogError("Scene to unload is invalid or the last loaded scene.");
                return null;
            }
            var op = new AsyncOperation();
            pendingUnloads.Add((scene, op));
            return op;
        }

        /// <summary>Runs queued loads and unloads (start of a frame).</summary>
        public static void ProcessPending()
        {
            foreach (var (scene, op) in pendingUnloads.ToArray())
            {
                pendingUnloads.Remove((scene, op));
                Unload(scene);
                op.Complete();
            }
            foreach (var item in pendingLoads.ToArray())
            {
                if (item.op != null && !item.op.allowSceneActivation) { item.op.progress = 0.9f; continue; }
                pendingLoads.Remove(item);
                LoadNow(item.reg, item.mode);
                item.op?.Complete();
            }
        }

        public static SceneData LoadNow(SceneRegistration reg, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in Loaded.ToArray()) Unload(s, force: true);
            var scene = new SceneData(reg.name, reg.buildIndex) { building = true };
            Loaded.Add(scene);
            SceneData previousActive = active;
            if (mode == LoadSceneMode.Single || previousActive == null || !previousActive.loaded) active = scene;
            SceneData outer = building;
            building = scene;
            // The scene's contents come from the builder delegate the host registered, run while
            // this scene receives every new root object; Unity reads them from a scene asset
            // instead.
            try { reg.builder?.Invoke(new Scene(scene)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = outer; scene.building = false; }
            // Unity wakes a scene's objects once all of them exist.
            foreach (Transform root in scene.roots.ToArray())
                if (root.owner.activeInHierarchy) LifeCycle.ActivateTree(root.owner);
            if (active == scene && previousActive != scene) SceneManager.RaiseActiveChanged(new Scene(previousActive), new Scene(scene));
            SceneManager.RaiseLoaded(new Scene(scene), mode);
            return scene;
        }

        public static void Unload(SceneData scene, bool force = false)
        {
            if (!scene.loaded) return;
            foreach (Transform root in scene.roots.ToArray())
                if (root.owner != null && !root.owner.isDestroyed) Loop.DestroyNow(root.owner);
            scene.roots.Clear();
            scene.loaded = false;
            Loaded.Remove(scene);
            if (active == scene && !force)
            {
                active = Loaded.FirstOrDefault();
                if (active != null) SceneManager.RaiseActiveChanged(new Scene(scene), new Scene(active));
            }
            SceneManager.RaiseUnloaded(new Scene(scene));
        }

        public static bool SetActive(SceneData scene)
        {
            if (scene == null || !scene.loaded || !Loaded.Contains(scene)) return false;
            SceneData previous = active;
            active = scene;
            if (previous != scene) SceneManager.RaiseActiveChanged(new Scene(previous), new Scene(scene));
            return true;
        }

        public static void DestroyAll()
        {
            pendingLoads.Clear();
            pendingUnloads.Clear();
            foreach (SceneData s in Loaded.ToArray())
                foreach (Transform root in s.roots.ToArray())
                    if (!root.owner.isDestroyed) Loop.DestroyNow(root.owner);
            if (dontDestroyOnLoad != null)
                foreach (Transform root in dontDestroyOnLoad.roots.ToArray())
                    if (!root.owner.isDestroyed) Loop.DestroyNow(root.owner);
        }

        public static void Reset()
        {
            DestroyAll();
            foreach (SceneData s in Loaded) s.loaded = false;
            Loaded.Clear();
            Registered.Clear();
            active = null;
            dontDestroyOnLoad = null;
            building = null;
        }
    }
}
