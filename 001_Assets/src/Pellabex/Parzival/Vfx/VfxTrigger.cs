using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Fires the one-shot effect of a VFX prefab (a muzzle flash, a portal burst): plays its particle systems again and
    /// sets the "Activate" trigger on its animators, as EffectTrigger does by hand in the test scenes.
    /// </summary>
    public class VfxTrigger : MonoBehaviour
    {
        /// <summary>
        /// Hashed once; SetTrigger takes the id instead of the name every time.
        /// </summary>
        private static readonly int ActivateId = Animator.StringToHash("Activate");

        private ParticleSystem[] particleSystems;
        private Animator[] animators;

        public int TriggerCount { get; private set; }

        private void Awake()
        {
            CacheParts();
        }

        public void Trigger()
        {
            // Trigger may be called before Awake has run (for instance on an object that has not
            // been activated yet), so the parts are cached here too.
            if (particleSystems == null)
            {
                CacheParts();
            }

            TriggerCount++;

            for (int i = 0; i < particleSystems.Length; i++)
            {
                // Children destroyed after caching stay in the array and compare equal to null.
                if (particleSystems[i] != null)
                {
                    // Every child system is already in the array, so playing with children would
                    // restart them twice.
                    particleSystems[i].Play(false);
                }
            }

            for (int i = 0; i < animators.Length; i++)
            {
                if (animators[i] != null)
                {
                    animators[i].SetTrigger(ActivateId);
                }
            }
        }

        private void CacheParts()
        {
            // Inactive children are included, so parts switched on later still fire.
            particleSystems = GetComponentsInChildren<ParticleSystem>(true);
            animators = GetComponentsInChildren<Animator>(true);
        }
    }
}
