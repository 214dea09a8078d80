// Stand-in for the Unity player itself (not Unity API): the host's handle on the engine stand-in — scenes, frames, the main thread, test resets.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>True once Application.Quit() was called.</summary>
        public static bool QuitRequested => Engine.Loop.quitRequested;

        /// <summary>Every line Debug logs, with its type (for tests).</summary>
        public static event Action<LogType, string> Logged { add => Debug.logged += value; remove => Debug.logged -= value; }

        /// <summary>URLs passed to Application.OpenURL, in order.</summary>
        public static IReadOnlyList<string> OpenedUrls { get { lock (Application.openedUrls) return Application.openedUrls.ToArray(); } }

        /// <summary>Where PlayerPrefs and caches live (default: env OUTPOST_DATA, else &lt;app&gt;/Data). Setting it drops the PlayerPrefs cache.</summary>
        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set { Application.persistentPath = value; PlayerPrefs.DropCache(); }
        }

        /// <summary>Registers the builder of a scene: it creates the scene's root objects when the scene loads.</summary>
        public static void RegisterScene(int buildIndex, string name, Action<Scene> builder)
        {
            Engine.Scenes.Registered.RemoveAll(r => r.buildIndex == buildIndex);
            Engine.Scenes.Registered.Add(new Engine.SceneRegistration { buildIndex = buildIndex, name = name, builder = builder });
            Engine.Scenes.Registered.Sort((a, b) => a.buildIndex.CompareTo(b.buildIndex));
        }

        /// <summary>Flags an object built by the host as a scene root whose components get their serialized references wired with blank children.</summary>
        public static void MarkAsSceneRoot(GameObject go)
        {
            go.wireOnAdd = true;
            foreach (Component c in go.components.ToArray())
                if (c is not Transform) Engine.Placeholders.Wire(c);
        }

        /// <summary>Gives a serialized array that the code reads by a fixed count the blank elements its prefab holds, each under an element of the array named by under (or under the owner).</summary>
        public static void SetPrefabArray(Type owner, string field, int count, string under = null) => Engine.Placeholders.Arrays[(owner, field)] = (count, under);

        /// <summary>Marks a wired part that the prefab holds inactive (its owner shows it when needed).</summary>
        public static void SetPrefabPartInactive(Type owner, string field) => Engine.Placeholders.InactiveParts.Add((owner, field));

        /// <summary>Gives a serialized number of a wired script the value its prefab holds.</summary>
        public static void SetPrefabValue(Type owner, string field, object value) => Engine.Placeholders.Values[(owner, field)] = value;

        /// <summary>Makes a wired field hold the part that another script under the same root holds in its field.</summary>
        public static void SetPrefabPartOf(Type owner, string field, Type holder, string holderField) => Engine.Placeholders.PartsOf[(owner, field)] = (holder, holderField);

        /// <summary>Gives the blank prefabs whose names start with prefix the script their prefabs carry.</summary>
        public static void SetPrefabScript(string prefix, Type script) => Engine.Placeholders.Scripts[prefix] = script;

        /// <summary>Gives the blank prefabs whose names start so a capsule collider of that radius and height, standing on their origin.</summary>
        public static void SetPrefabCollider(string prefix, float radius, float height) => Engine.Placeholders.Colliders[prefix] = (radius, height);

        /// <summary>Marks a script that only the code adds to objects: a blank object's GetComponent does not give it one.</summary>
        public static void SetAddedByCode(Type script) => Engine.Placeholders.AddedByCode.Add(script);

        /// <summary>The inspector joins that wired part's events to the owner's handlers named after handlerName (a field spelt otherwise).</summary>
        public static void SetPrefabPartHandlerName(Type owner, string field, string handlerName) => Engine.Placeholders.HandlerNames[(owner, field)] = handlerName;

        /// <summary>A wired part that the prefab holds inside a container of its own (the code reaches the container through the part's parent).</summary>
        public static void SetPrefabPartContainer(Type owner, string field, string container) => Engine.Placeholders.PartContainers[(owner, field)] = container;

        /// <summary>A serialized reference that the prefab points at the part of that type wired elsewhere under the same root.</summary>
        public static void SetPrefabSharedPart(Type owner, string field) => Engine.Placeholders.SharedParts.Add((owner, field));

        /// <summary>An event trigger the prefab puts on a part of the owner (a wired field's part, or a blank child of that name): the pointer event calls the owner's public method.</summary>
        public static void SetPrefabTrigger(Type owner, string part, EventSystems.EventTriggerType id, string method) => Engine.Placeholders.Triggers.Add((owner, part, id, method));

        /// <summary>True for blank objects that stand for art (loaded prefabs, wired children, their clones).</summary>
        public static bool IsPlaceholder(GameObject go) => go != null && go.isPlaceholder;

        /// <summary>Opens the app as Unity does: loads scene 0 (its objects wake up), before the first frame.</summary>
        public static void Start()
        {
            using (Engine.LoopSynchronizationContext.Enter())
            {
                Engine.SceneRegistration first = Engine.Scenes.Registered.FirstOrDefault();
                if (first == null) { Debug.LogError("[Host.Start] no scene registered"); return; }
                Engine.Scenes.LoadNow(first, LoadSceneMode.Single);
            }
        }

        /// <summary>Runs one frame: handed-back work, scene loads, FixedUpdate steps, Start, Invoke, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            using (Engine.LoopSynchronizationContext.Enter()) Engine.Loop.Step(deltaTime);
        }

        /// <summary>Runs frames paced to real time until Application.Quit(), then sends OnApplicationQuit and tears the scenes down.</summary>
        public static void Run(int targetFps = 60)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested)
            {
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : targetFps;
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Min(now - last, 0.25));
                last = now;
                double wait = 1.0 / Math.Max(1, fps) - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            Quit();
        }

        /// <summary>For tests: steps frames of deltaTime until the condition holds or timeoutSeconds of real time passed; sleeps a little between frames so other threads progress.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f, float deltaTime = 1f / 60f)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                if (condition()) return true;
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Step(deltaTime);
                if (!Engine.Loop.HasPostedWork) Thread.Sleep(1);
            }
        }

        /// <summary>For tests: steps the given number of frames.</summary>
        public static void StepFrames(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>For tests and drivers: runs the action now, on this thread, as main-thread code (awaits inside it come back to the loop).</summary>
        public static void Call(Action action)
        {
            using (Engine.LoopSynchronizationContext.Enter()) action();
        }

        /// <summary>Hands work from another thread back to the loop (runs at the start of the next frame).</summary>
        public static void Post(Action action) => Engine.Loop.Post(action);

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationFocus and OnApplicationPause, as on a phone.</summary>
        public static void SetPaused(bool paused)
        {
            using (Engine.LoopSynchronizationContext.Enter())
            {
                foreach (MonoBehaviour mb in Engine.Loop.LiveScripts())
                    Engine.LifeCycle.Call(mb, Engine.LifeCycle.For(mb.GetType()).OnApplicationFocus, !paused);
                foreach (MonoBehaviour mb in Engine.Loop.LiveScripts())
                    Engine.LifeCycle.Call(mb, Engine.LifeCycle.For(mb.GetType()).OnApplicationPause, paused);
            }
        }

        /// <summary>What Unity does on quitting: OnApplicationQuit to every script, PlayerPrefs saved, every object destroyed.</summary>
        public static void Quit()
        {
            using (Engine.LoopSynchronizationContext.Enter())
            {
                Engine.Loop.quitRequested = true;
                foreach (MonoBehaviour mb in Engine.Loop.LiveScripts())
                    Engine.LifeCycle.Call(mb, Engine.LifeCycle.For(mb.GetType()).OnApplicationQuit);
                PlayerPrefs.Save();
                Engine.Scenes.DestroyAll();
            }
        }

        /// <summary>For tests: destroys everything and forgets scenes, registrations, time, the quit flag, PlayerPrefs cache, placeholders, scene events.</summary>
        public static void Reset()
        {
            using (Engine.LoopSynchronizationContext.Enter())
            {
                Engine.Scenes.Reset();
                Engine.Coroutines.Reset();
                Engine.Loop.Reset();
                Engine.Placeholders.Reset();
                SceneManager.ClearHandlers();
                Time.Reset();
                PlayerPrefs.DropCache();
                AssetBundle.UnloadAll();
                lock (Application.openedUrls) Application.openedUrls.Clear();
                Application.targetFrameRate = -1;
            }
        }
    }
}
