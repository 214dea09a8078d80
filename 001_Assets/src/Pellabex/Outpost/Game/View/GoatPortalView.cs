/*
 * Plays a portal effect for a pooled entity and hands the object back to its pool once the effects
 * finish. Init fires the VfxTrigger and starts a coroutine through CoroutineManager rather than on
 * this component. That coroutine waits one frame, waits for VfxDestroyableRoot to complete,
 * destroys it, and then returns this view to the pool. Reset and ClearRoutine stop any pending
 * coroutine, so a reused instance does not carry a stale return into its next use.
 */
using System.Collections;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Vfx;
using UnityEngine;
using Entity = Pellabex.Senso.Model.Entity;
using Pellabex.Parzival.Coroutines;

namespace Pellabex.Outpost.Game.View
{
  [RequireComponent(typeof(VfxTrigger))]
  [RequireComponent(typeof(VfxDestroyableRoot))]
  public class GoatPortalView : EntityView, IPoolable
  {
    private PoolManager poolManager;

    private VfxTrigger vfxTrigger;
    private VfxDestroyableRoot vfxDestroyableRoot;
    private Coroutine waitForDestroyablesRoutine;
    private bool destroyCoroutineInitialised;

    private void Awake()
    {
      vfxTrigger = GetComponent<VfxTrigger>();
      vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();

      if (!destroyCoroutineInitialised)
      {
        destroyCoroutineInitialised = true;
        CreateDestroyRoutine();
        ClearRoutine();
      }
    }

    public override void Init(Entity entity, PoolManager poolManager)
    {
      base.Init(entity, poolManager);
      this.poolManager = poolManager;
      vfxTrigger.Trigger();

      CreateDestroyRoutine();
    }

    private void CreateDestroyRoutine()
    {
      waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
    }

    private IEnumerator WaitForDestroyables()
    {
      // Wait a frame for any children (i.e. Spawn Clouds) to initialise
      yield return null;
      yield return vfxDestroyableRoot.WaitForComplete();
      yield return vfxDestroyableRoot.Destroy();
      // poolManager is the one stored by Init, and the return happens only after the Destroy
      // enumerator has finished.
      poolManager.Return(this);
      ClearRoutine();
    }

    public new void Reset()
    {
      base.Reset();
      ClearRoutine();
      vfxDestroyableRoot?.ResetAll();
    }

    private void ClearRoutine()
    {
      if (waitForDestroyablesRoutine != null)
      {
        CoroutineManager.Instance?.StopExternalCoroutine(waitForDestroyablesRoutine);
        waitForDestroyablesRoutine = null;
      }
    }
  }
}
