/*
 * Weapon view that, on Init, stretches its object across X and Z to the weapon's collider radius,
 * clears its rotation and plays its Animation.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	[RequireComponent(typeof(Animation))]
	public class SimpleAnimationWeaponView : WeaponView
	{
		private Animation animator;

		protected void Awake()
		{
			animator = GetComponent<Animation>();
		}

		public override void Init(Entity entity, PoolManager poolManager)
		{
			base.Init(entity, poolManager);
			var weapon = entity as Weapon;

			// A radius below 1 is raised to 1, and Y stays at 1; for example, radius 2.5 gives
			// (2.5, 1, 2.5).
			transform.localScale = new Vector3(Mathf.Max(weapon.Collider.Radius, 1f), 1, Mathf.Max(1f, weapon.Collider.Radius));
			transform.rotation = Quaternion.identity;
			animator.Play();
		}
	}
}
