/*
 * Pairs a pooled weapon view with its locator, its hand and its locator name. Renderers are
 * collected once in the constructor, so any added later are not listed. Return sends the weapon
 * back to the pool it was given.
 */
using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class WeaponEntry
    {
        public WeaponEntry(WeaponView weapon, PoolManager pool, Transform weaponLocator, bool isRightHand, string locatorName)
        {
            Weapon = weapon;
            this.pool = pool;
            WeaponLocator = weaponLocator;
            IsRightHand = isRightHand;
            LocatorName = locatorName;
            Renderers = Weapon.GetComponentsInChildren<Renderer>();
        }

        public WeaponView Weapon { get; }

        public Transform WeaponLocator { get; }

        public bool IsRightHand { get; }

        public string LocatorName { get; }

        public Renderer[] Renderers { get; }

        private readonly PoolManager pool;

        public void Return()
        {
            pool.Return(Weapon);
        }
    }
}
