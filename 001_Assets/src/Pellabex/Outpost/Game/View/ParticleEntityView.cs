/*
 * Entity view for a particle effect that plays on Init and, once returned, goes back to its pool
 * only after its destroyable effects finish. Return starts a coroutine on CoroutineManager that
 * waits one frame, waits on VfxDestroyableRoot.Destroy and then calls Return on the inherited
 * pool. Reset, OnDestroy and any repeated Return stop a pending routine first, so at most one runs
 * per view.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Vfx;
using UnityEngine;
using Entity = Pellabex.Senso.Model.Entity;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleEntityView : EntityView
    {
        /// <summary>
        /// Static, so it is shared by every ParticleEntityView; only on the first Awake is a
        /// destroy routine started and then stopped at once.
        /// </summary>
        private static bool destroyRoutineInitialised;
        private VfxDestroyableRoot vfxDestroyableRoot;
        private ParticleSystem ps;

        private Coroutine waitForDestroyablesRoutine;

        public void Init()
        {
            // Passing true also plays the child particle systems.
            ps.Play(true);
        }

        public override void Return()
        {
            ClearRoutine();
            CreateDestroyRoutine();
        }

        private void CreateDestroyRoutine()
        {
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        public override void Init(Entity entity, Parzival.Pooling.PoolManager pool)
        {
            base.Init(entity, pool);
            Init();
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return null;
            yield return vfxDestroyableRoot.Destroy();
            pool.Return(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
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

        public override void Reset()
        {
            // Rewinds the destroyable effects and cancels a pending return, so a reused view is
            // not sent back to the pool while in use.
            vfxDestroyableRoot?.ResetAll();

            ClearRoutine();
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
