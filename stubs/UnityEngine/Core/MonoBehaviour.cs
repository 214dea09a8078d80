// Stand-in for UnityEngine.MonoBehaviour (Unity engine, not rebuilt): the script base; coroutines and Invoke run on the frame loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Of Unity's Invoke family only Invoke is here; InvokeRepeating, CancelInvoke and IsInvoking
    /// are absent.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal Engine.BehaviourState state;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            return Engine.Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.LifeCycle.FindMethod(GetType(), methodName, value != null ? 1 : 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null);
            return Engine.Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Engine.Coroutines.Stop(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.Coroutines.Stop(this, routine);
        public void StopCoroutine(string methodName) => Engine.Coroutines.Stop(this, methodName);
        public void StopAllCoroutines() => Engine.Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Engine.Loop.ScheduleInvoke(this, methodName, time);

    }
}
