/*
 * Plays a pooled explosion effect: Init positions it and triggers its audio, and Update counts
 * down a lifetime in frames. When the count runs out, a coroutine on the shared CoroutineManager
 * waits for the VfxDestroyableRoot to finish, then returns the object to the pool given in Init.
 * Reset, InitReset and OnDestroy stop any pending coroutine.
 */
using System.Collections;
using Pellabex.Outpost.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    public class ExplosionView : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// Static, so the block it guards in Awake runs for the first ExplosionView woken, not for
        /// each one.
        /// </summary>
        private static bool destroyRoutineInitialised;

        protected bool Initialized;
        
        private VfxDestroyableRoot vfxDestroyableRoot;
        /// <summary>
        /// Held so ClearRoutine can stop it on the CoroutineManager.
        /// </summary>
        private Coroutine waitForDestroyablesRoutine;
        
        private int duration;
        private PoolManager poolManager;

        protected virtual void Awake()
        {
            vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();

            // Init Static
            if (destroyRoutineInitialised == false)
            {
                destroyRoutineInitialised = true;
                CreateDestroyRoutine();
                ClearRoutine();
            }
        }

        public virtual void Init(Vector3 position, float radius, int duration, PoolManager pool, CMExplosion explosion)
        {
            // Re-Init of a pooled instance clears the last run's state and routine first.
            if (Initialized)
                InitReset();

            poolManager = pool;
            
            Initialized = true;
            enabled = true;
            
            // Counted in Update calls, not seconds: a value of 30 lasts 30 frames.
            this.duration = duration;
            transform.localPosition = position;

            if (explosion.TriggerAudioIds != null)
            {
                OutpostAudioManager.PlayGameEffect(explosion.TriggerAudioIds, transform.position);
            }
        }

        public virtual void Reset()
        {
            vfxDestroyableRoot?.ResetAll();
            ClearRoutine();
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        protected virtual void InitReset()
        {
            Initialized = false;

            vfxDestroyableRoot?.ResetAll();

            enabled = false;

            duration = 0;

            ClearRoutine();
        }

        private void Update()
        {
            if (Initialized)
            {
                duration--;
                // Initialized and enabled are cleared before the routine starts, so the countdown
                // starts it only once.
                if (duration <= 0)
                {
                    Initialized = false;
                    enabled = false;
                    CreateDestroyRoutine();
                }
            }
        }
        
        private void CreateDestroyRoutine()
        {
            // Runs on the shared CoroutineManager, not on this component.
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }
        
        private void OnDestroy()
        {
            ClearRoutine();
        }

        private IEnumerator WaitForDestroyables()
        {
            // Returns to poolManager only after the destroyable effects have finished.
            yield return vfxDestroyableRoot.Destroy();

            poolManager.Return(this);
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
