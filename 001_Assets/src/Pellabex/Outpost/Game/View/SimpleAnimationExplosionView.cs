/*
 * Explosion view that, on Init, scales its object uniformly to the given radius and plays its
 * Animation component. It puts the scale back to one whenever it is reset.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	[RequireComponent(typeof(Animation))]
	public class SimpleAnimationExplosionView : ExplosionView
	{
		private float targetRadius;
		private Animation simpleAnimation;

		protected override void Awake()
		{
			base.Awake();

			simpleAnimation = GetComponent<Animation>();
		}

		public override void Init(Vector3 position, float radius, int duration, PoolManager poolManager, CMExplosion explosion)
		{
			base.Init(position, radius, duration, poolManager, explosion);
			this.targetRadius = radius;

			// The radius maps directly to scale, so a radius of 3 gives (3, 3, 3).
			transform.localScale = new Vector3(targetRadius, targetRadius, targetRadius);
			simpleAnimation.Play();
		}

		protected override void InitReset()
		{
			base.InitReset();

			this.targetRadius = 0f;
			transform.localScale = Vector3.one;
		}

		public override void Reset()
		{
			base.Reset();

			transform.localScale = Vector3.one;
		}
	}
}
