/*
 * Pooled muzzle flash that plays its VfxTrigger on demand and hands itself back to the pool it was
 * given. Init must set the pool before Return is called, and Reset does nothing between uses.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxTrigger))]
    public class MuzzleFlashView : MonoBehaviour, IPoolable
    {
        private PoolManager pool;

        private VfxTrigger vfxTrigger;

        private void Awake()
        {
            vfxTrigger = GetComponent<VfxTrigger>();
        }

        public void Init(PoolManager pool)
        {
            this.pool = pool;
        }

        public void Reset()
        {
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        public void Trigger()
        {
            vfxTrigger.Trigger();
        }

        public void Return()
        {
            pool.Return(this);
        }
    }
}
