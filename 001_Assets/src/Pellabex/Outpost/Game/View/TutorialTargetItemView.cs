/*
 * Keeps a pooled tutorial target's view in step with its crate's energy. Init reads the starting
 * Energy from the entity when it is a Crate (else zero) and sets the health bar without animation.
 * UpdateEnergy compares each new value with the last to tell damage apart, animates the bar and
 * arms the wobble timer that Update decays. Destroyed is shared state: it is set once energy
 * reaches zero, keeps Show from revealing the model, stops Return from puffing twice, and is
 * cleared by Reset for reuse.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The shooting target of the first-run tutorial (the "ftue_target" model, a crate entity of the tutorial game).
    /// Its health bar is part of the model; a hit wobbles it, and it puffs away when its energy is gone or when it is
    /// returned to its pool.
    /// </summary>
    public class TutorialTargetItemView : EntityView
    {
        private const float HitDuration = 0.25f;
        private const float HitAngle = 12f;

        [SerializeField]
        private GameObject innerAssetGameObject;

        [SerializeField]
        private Transform targetTransform;

        [SerializeField]
        private GumSlider healthBarFillSlider;

        /// <summary>
        /// Seconds left of the current wobble; zero or below means no wobble is running.
        /// </summary>
        private float hitTimer;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public float Energy { get; private set; }

        public bool Destroyed { get; private set; }

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public override void Init(Entity entity, PoolManager poolManager)
        {
            base.Init(entity, poolManager);

            Crate crate = entity as Crate;
            Energy = crate != null ? crate.Energy : 0f;
            Destroyed = false;
            hitTimer = 0f;

            if (healthBarFillSlider != null)
            {
                healthBarFillSlider.SetFill(GetFill(), false, false);
            }
        }

        public override void Show()
        {
            base.Show();

            if (innerAssetGameObject != null)
            {
                innerAssetGameObject.SetActive(!Destroyed);
            }
        }

        public override void Hide()
        {
            base.Hide();

            if (innerAssetGameObject != null)
            {
                innerAssetGameObject.SetActive(false);
            }
        }

        public void UpdateEnergy(float energy)
        {
            // Only a drop counts as damage; an equal or higher value still moves the bar but
            // passes false as damaged and starts no wobble.
            bool damaged = energy < Energy;
            Energy = energy;

            if (healthBarFillSlider != null)
            {
                healthBarFillSlider.SetFill(GetFill(), true, damaged);
            }

            if (damaged)
            {
                hitTimer = HitDuration;
            }

            // The Destroyed check makes the puff and hiding happen once, even if later updates
            // keep energy at or below zero.
            if (Energy <= 0f && !Destroyed)
            {
                Destroyed = true;
                Puff();

                if (innerAssetGameObject != null)
                {
                    innerAssetGameObject.SetActive(false);
                }
            }
        }

        public void ShowEnergyUpdateView(int damage)
        {
            GameView.Instance.ShowEnergyUpdateView(this, damage, false, false, false);
        }

        public override void Return()
        {
            // A target that already puffed on destruction is returned without a second puff.
            if (!Destroyed)
            {
                Puff();
            }

            base.Return();
        }

        public override void Reset()
        {
            base.Reset();

            // Clears the destroyed state and any running wobble, and stands the target upright, so
            // a pooled instance comes back whole.
            Destroyed = false;
            hitTimer = 0f;

            if (targetTransform != null)
            {
                targetTransform.localRotation = Quaternion.identity;
            }

            if (innerAssetGameObject != null)
            {
                innerAssetGameObject.SetActive(true);
            }
        }

        // Unity events ////////////////////////////////////////////////////////////////////////////////////////////////

        protected override void Update()
        {
            base.Update();

            if (hitTimer <= 0f || targetTransform == null)
            {
                return;
            }

            hitTimer -= Time.deltaTime;
            // The sine runs three half-turns over the hit while its amplitude shrinks linearly to
            // zero. At hitTimer 0.125, progress is 0.5, sin(1.5π) is -1 and the amplitude is 12 ×
            // 0.125 / 0.25 = 6, giving -6 degrees; once the timer goes negative, Max makes the
            // last frame zero.
            float wobble = Mathf.Sin((1f - hitTimer / HitDuration) * Mathf.PI * 3f) * HitAngle * Mathf.Max(hitTimer, 0f) / HitDuration;
            targetTransform.localRotation = Quaternion.Euler(wobble, 0f, 0f);
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private float GetFill()
        {
            Crate crate = Entity as Crate;
            // A non-Crate entity or a MaxEnergy of zero or less shows an empty bar instead of
            // dividing by zero.
            if (crate == null || crate.MaxEnergy <= 0f)
            {
                return 0f;
            }

            return Mathf.Clamp01(Energy / crate.MaxEnergy);
        }

        private void Puff()
        {
            PoolManager puffPool = PoolingManager.GetPoolManager("puff");
            if (puffPool == null)
            {
                return;
            }

            // With no puff pool or a pooled item that is not a ParticleView, the puff is skipped.
            ParticleView puff = puffPool.Get() as ParticleView;
            if (puff == null)
            {
                return;
            }

            puff.transform.position = transform.position;
            puff.Init(puffPool, true);
        }
    }
}
