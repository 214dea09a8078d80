/*
 * Marks a trail effect as destroyed once its trail has had time to fade. On stop, it starts a
 * coroutine through the shared CoroutineManager that waits the TrailRenderer's time and then sets
 * Destroyed. On reset, it clears the drawn trail and cancels that wait.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [RequireComponent(typeof(TrailRenderer))]
    public class TrailRendererDestroyable : VfxDestroyable
    {
        /// <summary>
        /// Static, so it is shared by every instance of this type: only the first Awake of any of
        /// them starts and at once stops a routine.
        /// </summary>
        private static bool routineInitialised;

        private TrailRenderer trailRenderer;

        private Coroutine waitForClearRoutine;

        private WaitForSeconds waitYield;

        private void Awake()
        {
            trailRenderer = GetComponent<TrailRenderer>();
            // Built once from the trail's time, so a later change to trailRenderer.time does not
            // alter the wait length.
            waitYield = new WaitForSeconds(trailRenderer.time);
            
            if (!routineInitialised)
            {
                routineInitialised = true;
                CreateRoutine();
                ClearRoutine();
            }
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }


        protected override void InternalStop()
        {
            // Cancelling a pending wait first means a repeated stop restarts the full countdown
            // instead of leaving two waits running.
            ClearRoutine();
            CreateRoutine();
        }

        private void CreateRoutine()
        {
            waitForClearRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForClear());
        }

        protected override void InternalReset()
        {
            trailRenderer.Clear();

            ClearRoutine();
        }

        private IEnumerator WaitForClear()
        {
            yield return waitYield;

            Destroyed = true;
        }

        private void ClearRoutine()
        {
            if (waitForClearRoutine != null)
            {
                // The null-conditional skips the stop when no CoroutineManager instance exists.
                CoroutineManager.Instance?.StopExternalCoroutine(waitForClearRoutine);
            }

            waitForClearRoutine = null;
        }
    }
}
