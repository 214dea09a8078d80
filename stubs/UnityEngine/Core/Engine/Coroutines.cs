// Stand-in for Unity's coroutine scheduler (Unity engine, not rebuilt): runs IEnumerators, nested ones included, and resumes them when their yield instruction is met.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Engine
{
    internal sealed class Routine
    {
        public enum Wait { None, NextFrame, Seconds, EndOfFrame, Fixed, Async, Coroutine }

        public MonoBehaviour owner;
        public IEnumerator root;
        public string methodName;
        public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        public Wait wait;
        public int yieldFrame;
        public float until;
        public AsyncOperation operation;
        public Routine awaited;
        public bool finished;
    }

    internal static class Coroutines
    {
        public enum Phase { Fixed, Update, EndOfFrame }

        private static readonly List<Routine> running = new List<Routine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.isDestroyed || owner.owner == null || !owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner, root = routine, methodName = methodName };
            r.stack.Push(routine);
            running.Add(r);
            var handle = new Coroutine(r);
            Advance(r);
            return handle;
        }

        public static void Stop(MonoBehaviour owner, Coroutine c) { if (c != null && c.routine.owner == owner) Finish(c.routine); }
        public static void Stop(MonoBehaviour owner, IEnumerator e) { foreach (Routine r in running.ToArray()) if (r.owner == owner && r.root == e) Finish(r); }
        public static void Stop(MonoBehaviour owner, string name) { foreach (Routine r in running.ToArray()) if (r.owner == owner && r.methodName == name) Finish(r); }
        public static void StopAll(MonoBehaviour owner) { foreach (Routine r in running.ToArray()) if (r.owner == owner) Finish(r); }

        private static void Finish(Routine r)
        {
            r.finished = true;
            running.Remove(r);
        }

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        private static void Advance(Routine r)
        {
            r.wait = Routine.Wait.None;
            while (!r.finished)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(r); return; }
                if (r.finished) return;
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                r.yieldFrame = Time.frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested: r.stack.Push(nested); continue;
                    case Coroutine c: if (c.routine.finished) continue; r.awaited = c.routine; r.wait = Routine.Wait.Coroutine; return;
                    case WaitForSeconds w: r.until = Time.time + w.seconds; r.wait = Routine.Wait.Seconds; return;
                    case WaitForEndOfFrame: r.wait = Routine.Wait.EndOfFrame; return;
                    case WaitForFixedUpdate: r.wait = Routine.Wait.Fixed; return;
                    case AsyncOperation op: r.operation = op; r.wait = Routine.Wait.Async; return;
                    default: r.wait = Routine.Wait.NextFrame; return;
                }
            }
        }

        public static void Resume(Phase phase)
        {
            foreach (Routine r in running.ToArray())
            {
                if (r.finished) continue;
                if (r.owner.isDestroyed) { Finish(r); continue; }
                bool ready = phase switch
                {
                    Phase.Fixed => r.wait == Routine.Wait.Fixed,
                    Phase.EndOfFrame => r.wait == Routine.Wait.EndOfFrame,
                    _ => r.wait switch
                    {
                        Routine.Wait.NextFrame => r.yieldFrame < Time.frameCount,
                        Routine.Wait.Seconds => r.yieldFrame < Time.frameCount && Time.time >= r.until,
                        Routine.Wait.Async => r.yieldFrame < Time.frameCount && r.operation.isDone,
                        Routine.Wait.Coroutine => r.awaited.finished,
                        _ => false,
                    },
                };
                if (ready) Advance(r);
            }
        }

        public static void Reset() { foreach (Routine r in running) r.finished = true; running.Clear(); }
    }
}
