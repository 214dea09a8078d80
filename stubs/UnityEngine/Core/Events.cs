// Stand-in for UnityEngine.Events (Unity engine, not rebuilt): UnityEvent listeners added at run time, invoked in order; exceptions are logged.
// Persistent calls (what a prefab wires in the inspector: a target object's method) run first and survive RemoveAllListeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();
        private readonly List<(Object target, MethodInfo method, object[] fixedArgs)> persistent = new List<(Object, MethodInfo, object[])>();

        public void RemoveAllListeners() => listeners.Clear();

        internal IReadOnlyList<(Object target, MethodInfo method, object[] fixedArgs)> PersistentCalls => persistent;
        // fixedArgs: the argument the inspector gives the call (an option button's index), in place of the event's own.
        internal void AddPersistentCall(Object target, MethodInfo method, object[] fixedArgs = null) => persistent.Add((target, method, fixedArgs));

        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) => listeners.Remove(d);

        /// <summary>
        /// A failing call is logged and the remaining calls still run; Unity's Invoke lets a
        /// listener's exception propagate, which skips the calls after it.
        /// </summary>
        protected void Fire(Action<Delegate> call, params object[] args)
        {
            foreach ((Object target, MethodInfo method, object[] fixedArgs) in persistent.ToArray())
            {
                if (target == null) continue;   // destroyed target: Unity skips the call
                try { method.Invoke(target, fixedArgs ?? (method.GetParameters().Length == 0 ? null : args)); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (Delegate d in listeners.ToArray())
            {
                try { call(d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Fire(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Fire(d => ((UnityAction<T0>)d)(arg0), arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Fire(d => ((UnityAction<T0, T1>)d)(arg0, arg1), arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Fire(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2), arg0, arg1, arg2);
    }
}
