// Stand-in for Unity's player loop (Unity engine, not rebuilt): one frame in Unity's order, deferred destroys, Invoke, work handed back from other threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine.Engine
{
    internal static class Loop
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<(Object obj, float at)> timedDestroys = new List<(Object, float)>();
        private static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static float nextFixedTime;
        internal static volatile bool quitRequested;
        internal static readonly LoopSynchronizationContext Context = new LoopSynchronizationContext();

        public static bool HasPostedWork => !posted.IsEmpty;

        public static void Post(Action action)
        {
            if (action != null) posted.Enqueue(action);
        }

        public static void Register(MonoBehaviour mb)
        {
            if (mb.state.inLoopList) return;
            mb.state.inLoopList = true;
            behaviours.Add(mb);
        }

        /// <summary>The scripts enabled at this moment, in the order they were enabled (a snapshot).</summary>
        private static MonoBehaviour[] Enabled()
        {
            behaviours.RemoveAll(mb =>
            {
                if (mb.state.enabledInLoop && !mb.isDestroyed) return false;
                mb.state.inLoopList = false;
                return true;
            });
            return behaviours.ToArray();
        }

        private static bool Running(MonoBehaviour mb) => mb.state.enabledInLoop && !mb.isDestroyed;

        // The frame ////

        public static void Step(float dt)
        {
            if (dt < 0f) dt = 0f;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            float scaled = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.deltaTime = scaled;
            if (Time.frameCount > 1)
            {
                Time.unscaledTime += dt;
                Time.time += scaled;
            }

            RunPosted();
            Scenes.ProcessPending();
            StartPass();

            // Fixed steps that fall due by this frame's time.
            float frameDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && nextFixedTime <= Time.time)
            {
                Time.fixedTime = nextFixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Enabled())
                    if (Running(mb) && mb.state.started) LifeCycle.Call(mb, LifeCycle.For(mb.GetType()).FixedUpdate);
                Coroutines.Resume(Coroutines.Phase.Fixed);
                nextFixedTime += Time.fixedDeltaTime;
            }
            Time.deltaTime = frameDelta;

            StartPass();
            RunInvokes();
            foreach (MonoBehaviour mb in Enabled())
                if (Running(mb) && mb.state.started) LifeCycle.Call(mb, LifeCycle.For(mb.GetType()).Update);
            Coroutines.Resume(Coroutines.Phase.Update);
            foreach (MonoBehaviour mb in Enabled())
                if (Running(mb) && mb.state.started) LifeCycle.Call(mb, LifeCycle.For(mb.GetType()).LateUpdate);
            // Unity has already torn down this frame's destroyed objects when WaitForEndOfFrame
            // coroutines resume after rendering. Here those coroutines resume before
            // ProcessDestroys, so objects destroyed this frame are still present.
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
        }

        private static void StartPass()
        {
            foreach (MonoBehaviour mb in Enabled())
                if (Running(mb) && !mb.state.started) LifeCycle.StartIfNeeded(mb);
        }

        public static void RunPosted()
        {
            int count = posted.Count;   // work posted while running waits for the next frame
            for (int i = 0; i < count && posted.TryDequeue(out Action a); i++)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Invoke ////

        public static void ScheduleInvoke(MonoBehaviour mb, string method, float delay) => invokes.Add((mb, method, Time.time + Mathf.Max(0f, delay)));
        public static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method));

        private static void RunInvokes()
        {
            var due = invokes.Where(i => i.at <= Time.time).ToList();
            foreach (var i in due)
            {
                if (!invokes.Remove(i) || i.mb.isDestroyed) continue;
                if (!LifeCycle.CallByName(i.mb, i.method, null))
                    Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // Destroy ////

        public static void DestroyAtEndOfFrame(Object obj)
        {
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            pendingDestroys.Add(obj);
        }

        public static void DestroyLater(Object obj, float delay) => timedDestroys.Add((obj, Time.time + delay));

        private static void ProcessDestroys()
        {
            foreach (var item in timedDestroys.Where(d => d.at <= Time.time).ToList())
            {
                timedDestroys.Remove(item);
                DestroyAtEndOfFrame(item.obj);
            }
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object o in batch)
                    if (!o.isDestroyed) DestroyNow(o);
            }
        }

        public static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c:
                    if (c is MonoBehaviour mb) LifeCycle.Destroying(mb);
                    c.isDestroyed = true;
                    c.owner?.components.Remove(c);
                    break;
                // Unity sends OnDisable and OnDestroy to a ScriptableObject when it is destroyed.
                // This branch only sets the flag and calls neither.
                default: obj.isDestroyed = true; break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.isDestroyed) return;
            var nodes = new List<GameObject>();
            void Walk(GameObject g) { nodes.Add(g); foreach (Transform c in g.transform.children.ToArray()) Walk(c.owner); }
            Walk(root);
            foreach (GameObject g in nodes)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.isDestroyed) LifeCycle.Destroying(mb);
            if (root.isDestroyed) return;
            Scenes.Detach(root.transform);
            foreach (GameObject g in nodes)
            {
                g.isDestroyed = true;
                foreach (Component c in g.components) c.isDestroyed = true;
            }
        }

        // Application events ////

        public static IEnumerable<MonoBehaviour> LiveScripts() =>
            Scenes.AllSceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(mb => !mb.isDestroyed && mb.state != null && mb.state.awoken).ToList();

        public static void Reset()
        {
            foreach (MonoBehaviour mb in behaviours) if (mb.state != null) mb.state.inLoopList = false;
            behaviours.Clear();
            pendingDestroys.Clear();
            timedDestroys.Clear();
            invokes.Clear();
            while (posted.TryDequeue(out _)) { }
            nextFixedTime = 0f;
            quitRequested = false;
        }
    }

    /// <summary>Sends await continuations back to the frame loop, as Unity's UnitySynchronizationContext does.</summary>
    internal sealed class LoopSynchronizationContext : SynchronizationContext
    {
        [ThreadStatic] private static bool onLoop;

        public static IDisposable Enter()
        {
            SynchronizationContext previous = Current;
            bool wasOnLoop = onLoop;
            onLoop = true;
            SetSynchronizationContext(Loop.Context);
            return new Exit(previous, wasOnLoop);
        }

        private sealed class Exit : IDisposable
        {
            private readonly SynchronizationContext previous;
            private readonly bool wasOnLoop;
            public Exit(SynchronizationContext previous, bool wasOnLoop) { this.previous = previous; this.wasOnLoop = wasOnLoop; }
            public void Dispose() { onLoop = wasOnLoop; SetSynchronizationContext(previous); }
        }

        public override void Post(SendOrPostCallback d, object state) => Loop.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (onLoop) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Loop.Post(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
