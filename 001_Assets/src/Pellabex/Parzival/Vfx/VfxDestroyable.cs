/*
 * Base for effects that can be stopped, at once or after a delay, and later reset for reuse.
 * StopAll calls the subclass's InternalStop directly, or schedules it through the shared
 * CoroutineManager. Subclasses set Destroyed once their stop has finished. ResetAll cancels a
 * pending delayed stop, clears Destroyed and calls InternalReset.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public abstract class VfxDestroyable : MonoBehaviour
    {
        private static bool routineInitialised;

        [SerializeField]
        private float delay;

        private Coroutine routine;

        public bool Destroyed { get; protected set; }

        /// <summary>
        /// Read by VfxDestroyableRoot.IsAlive; virtual so a subclass may supply its own value.
        /// </summary>
        public virtual bool Alive { get; protected set; }

        private void Awake()
        {
            if (!routineInitialised)
            {
                routineInitialised = true;
                CreateRoutine();
                ClearRoutine();
            }
        }

        public void StopAll()
        {
            // A delay of zero or less stops at once; e.g. a delay of 0.5 runs InternalStop half a
            // second later through DelayedStop.
            if (delay > 0f)
            {
                CreateRoutine();
            }
            else
            {
                InternalStop();
            }
        }

        protected abstract void InternalStop();

        private void CreateRoutine()
        {
            routine = CoroutineManager.Instance.StartExternalCoroutine(DelayedStop());
        }

        private void ClearRoutine()
        {
            if (routine != null)
            {
                CoroutineManager.Instance.StopExternalCoroutine(routine);
            }

            routine = null;
        }

        private IEnumerator DelayedStop()
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            InternalStop();
        }

        public void ResetAll()
        {
            ClearRoutine();
            Destroyed = false;
            InternalReset();
        }

        protected abstract void InternalReset();
    }
}
