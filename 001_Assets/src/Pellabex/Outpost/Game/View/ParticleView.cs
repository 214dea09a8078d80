/*
 * Pooled particle effect that plays when Init is called and returns itself to its pool once its
 * destroyable effects have finished. The return runs as a coroutine on CoroutineManager: it waits
 * two frames, then waits on VfxDestroyableRoot.Destroy, then calls PoolManager.Return. With
 * autoDestroy the return starts right after playing; otherwise the caller triggers it through
 * Return.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleView : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// Static per class, so only the first ParticleView to wake starts a destroy routine and
        /// then stops it at once.
        /// </summary>
        private static bool destroyRoutineInitialised;
        private VfxDestroyableRoot vfxDestroyableRoot;
        private ParticleSystem ps;

        private Coroutine waitForDestroyablesRoutine;

        private PoolManager poolManager;

        public void Init(PoolManager pool, bool autoDestroy)
        {
            this.poolManager = pool;

            ps.Play(true);

            if (autoDestroy)
            {
                // Stops any earlier routine so that two pending returns never run at once for the
                // same view.
                ClearRoutine();
                CreateDestroyRoutine();
            }
        }

        private void CreateDestroyRoutine()
        {
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        public void Return()
        {
            ClearRoutine();
            CreateDestroyRoutine();
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return null;
            yield return null;
            yield return vfxDestroyableRoot.Destroy();

            poolManager.Return(this);
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }

        private void Awake()
        {
            vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();
            ps = GetComponent<ParticleSystem>();

            if (!destroyRoutineInitialised)
            {
                destroyRoutineInitialised = true;
                CreateDestroyRoutine();
                ClearRoutine();
            }
        }

        /// <summary>
        /// Called on reuse; it rewinds the destroyable effects and drops any pending return.
        /// </summary>
        public void Reset()
        {
            vfxDestroyableRoot?.ResetAll();

            ClearRoutine();
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        private void ClearRoutine()
        {
            if (waitForDestroyablesRoutine != null)
            {
                CoroutineManager.Instance.StopExternalCoroutine(waitForDestroyablesRoutine);
                waitForDestroyablesRoutine = null;
            }
        }
    }
}
