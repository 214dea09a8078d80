// Stand-in for Unity's script messages (Unity engine, not rebuilt): finds Awake/OnEnable/Start/... by reflection on any access level and calls them when Unity would.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Engine
{
    /// <summary>Per-script state kept by the loop.</summary>
    internal sealed class BehaviourState
    {
        public bool awoken;
        public bool started;
        public bool enabledInLoop;   // OnEnable ran and OnDisable did not since
        public bool inLoopList;
    }

    /// <summary>The messages one script type answers (most derived declaration, any access level).</summary>
    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus, OnApplicationQuit;
    }

    internal static class LifeCycle
    {
        private static readonly ConcurrentDictionary<Type, Messages> MessageCache = new();
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> MethodCache = new();

        public static Messages For(Type type) => MessageCache.GetOrAdd(type, t => new Messages
        {
            Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
            Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0), FixedUpdate = FindMethod(t, "FixedUpdate", 0),
            OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0),
            OnApplicationPause = FindMethod(t, "OnApplicationPause", 1), OnApplicationFocus = FindMethod(t, "OnApplicationFocus", 1),
            OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
        });

        /// <summary>The most derived instance method of that name and parameter count, public or not, up to (not including) the engine's bases.</summary>
        public static MethodInfo FindMethod(Type type, string name, int parameterCount) => MethodCache.GetOrAdd((type, name, parameterCount), key =>
        {
            for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == key.Item2 && x.GetParameters().Length == key.Item3 && !x.IsGenericMethodDefinition);
                if (m != null) return m;
            }
            return null;
        });

        public static object Call(object target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try { return method.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>SendMessage and Invoke: calls the named method if the script has one.</summary>
        public static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            // Unity's Invoke calls only parameterless methods. Loop.RunInvokes passes a null value
            // here, so the fallback also finds a method with one parameter and calls it with null.
            MethodInfo m = FindMethod(mb.GetType(), name, value != null ? 1 : 0) ?? (value == null ? FindMethod(mb.GetType(), name, 1) : null);
            if (m == null) return false;
            Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : Array.Empty<object>());
            return true;
        }

        private static bool Suspended(GameObject go) => go.sceneData != null && go.sceneData.building;

        // Activation ////

        public static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.owner.activeInHierarchy && !Suspended(c.owner)) Activate(mb);
        }

        public static void EnabledChanged(Behaviour b)
        {
            if (b is not MonoBehaviour mb || !Object.IsAlive(mb) || b.owner == null || !b.owner.activeInHierarchy || Suspended(b.owner)) return;
            if (mb.enabledFlag) Activate(mb);
            else Deactivate(mb);
        }

        public static void HierarchyActivityChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || Suspended(go)) return;
            if (now) ActivateTree(go);
            else DeactivateTree(go);
        }

        /// <summary>Awake then OnEnable per script, parent before children, for every object of the tree that is active.</summary>
        public static void ActivateTree(GameObject root)
        {
            foreach (GameObject go in ActiveNodes(root))
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && go.activeInHierarchy) Activate(mb);
        }

        private static void DeactivateTree(GameObject root)
        {
            foreach (GameObject go in ActiveNodes(root, true))
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        Deactivate(mb);
                        Coroutines.StopAll(mb);
                    }
        }

        /// <summary>The tree's objects whose own active flags are set (the root's too, unless it is just being deactivated), in pre-order (a snapshot).</summary>
        private static List<GameObject> ActiveNodes(GameObject root, bool anyRoot = false)
        {
            var list = new List<GameObject>();
            void Walk(GameObject g)
            {
                if ((!g.activeFlag && !(anyRoot && g == root)) || g.isDestroyed) return;
                list.Add(g);
                foreach (Transform c in g.transform.children.ToArray()) Walk(c.owner);
            }
            Walk(root);
            return list;
        }

        public static void Activate(MonoBehaviour mb)
        {
            mb.state ??= new BehaviourState();
            Messages m = For(mb.GetType());
            if (!mb.state.awoken)
            {
                mb.state.awoken = true;
                Call(mb, m.Awake);
                if (mb.isDestroyed || !mb.owner.activeInHierarchy) return;
            }
            if (!mb.enabledFlag || mb.state.enabledInLoop) return;
            mb.state.enabledInLoop = true;
            Loop.Register(mb);
            Call(mb, m.OnEnable);
        }

        public static void Deactivate(MonoBehaviour mb)
        {
            if (mb.state == null || !mb.state.enabledInLoop) return;
            mb.state.enabledInLoop = false;
            Call(mb, For(mb.GetType()).OnDisable);
        }

        /// <summary>Start once, before the first Update, for scripts that are enabled.</summary>
        public static void StartIfNeeded(MonoBehaviour mb)
        {
            if (mb.state.started || !mb.state.enabledInLoop || mb.isDestroyed) return;
            mb.state.started = true;
            MethodInfo start = For(mb.GetType()).Start;
            if (start == null) return;
            if (typeof(IEnumerator).IsAssignableFrom(start.ReturnType))
            {
                if (Call(mb, start) is IEnumerator routine) Coroutines.Start(mb, routine, "Start");
            }
            else Call(mb, start);
        }

        /// <summary>OnDisable and OnDestroy as Unity sends them when a script goes away.</summary>
        public static void Destroying(MonoBehaviour mb)
        {
            Deactivate(mb);
            Coroutines.StopAll(mb);
            Loop.CancelInvoke(mb, null);
            if (mb.state != null && mb.state.awoken) Call(mb, For(mb.GetType()).OnDestroy);
        }

        public static void ScriptableObjectCreated(ScriptableObject so)
        {
            Messages m = For(so.GetType());
            Call(so, m.Awake);
            Call(so, m.OnEnable);
        }
    }
}
