/*
 * Pool manager that switches pooled objects on and off: items handed out by Get are activated, and
 * returned items are moved under the VFX pool container and deactivated once the base pool has
 * taken them back.
 */
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class VfxPoolManager : PoolManager
    {
        public VfxPoolManager(
            string poolId, IPoolableFactory factory,
            PoolableResetType resetType, uint initialSize, uint maxSize) :
            base(poolId, factory, resetType, initialSize, maxSize)
        {

        }

        public override IPoolable Get()
        {
            IPoolable returnValue = base.Get();
            if (returnValue is Component component)
            {
                component.gameObject.SetActive(true);  
            }

            return returnValue;
        }

        /// <summary>
        /// VfxPoolContainer.Instance must exist whenever a Component is returned, because its
        /// transform becomes the new parent.
        /// </summary>
        public override void Return(IPoolable item)
        {
            base.Return(item);
            if (item is Component component)
            {
                component.transform.SetParent(VfxPoolContainer.Instance.transform);
            }
            if (item is Component component1)
            {
                component1.gameObject.SetActive(false);
            }
        }
    }
}
