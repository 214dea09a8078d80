/*
 * Drives two rings under an entity: a rarity ring tinted by SetRarity, and an interaction ring
 * whose shader Depth value runs from 0 to 1 over a timed interaction. UpdateInteraction is not a
 * Unity message, so its owner must call it each frame; it hides the ring once progress reaches 1.
 */
using Pellabex.Outpost.Graphics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class EntityInteractionView : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer interactionRing;
        [SerializeField]
        private MeshRenderer rarityRing;

        /// <summary>
        /// One block is reused for every write, so progress updates do not allocate.
        /// </summary>
        private MaterialPropertyBlock interactionPropertyBlock;
        private bool interacting;
        private float interactionDuration;
        private float interactionStartTime;
        /// <summary>
        /// Starts at -1 so the first progress value always differs and is written.
        /// </summary>
        private float lastInteractionProgress = -1;

        private void Awake()
        {
            interactionPropertyBlock = new MaterialPropertyBlock();
        }

        public void SetRarity(Color color)
        {
            // Uses material, not sharedMaterial, so the tint goes to this renderer's own material
            // instance.
            rarityRing.material.SetColor(ShaderProperties.Color, color);
        }

        public void UpdateInteraction()
        {
            if (interacting)
            {
                var interactTime = Time.time - interactionStartTime;
                // Elapsed over duration: with a 2 s duration, 0.5 s in gives 0.25.
                var interactionProgress = interactTime / interactionDuration;
                UpdateInteractionProgress(interactionProgress);
                if (interactionProgress >= 1f)
                {
                    HideInteraction();
                }
            }
        }

        public void UpdatePosition(Vector3 transformPosition)
        {
            interactionRing.transform.position = transformPosition;
            rarityRing.transform.position = transformPosition;
        }

        public void ShowInteraction(float duration)
        {
            interacting = true;
            interactionDuration = duration;
            interactionStartTime = Time.time;
            interactionRing.gameObject.SetActive(true);
        }

        public void HideInteraction()
        {
            interacting = false;
            interactionRing.gameObject.SetActive(false);
        }

        private void UpdateInteractionProgress(float interactionProgress)
        {
            // Skips the property block write when progress has not changed.
            if (!Mathf.Approximately(interactionProgress, lastInteractionProgress))
            {
                lastInteractionProgress = interactionProgress;
                interactionPropertyBlock.SetFloat(ShaderProperties.Depth, interactionProgress);
                interactionRing.SetPropertyBlock(interactionPropertyBlock);
            }
        }
        
        public void Reset()
        {
            // Writes 0 so a reused ring starts empty; nothing is written if the last value was
            // already about 0.
            UpdateInteractionProgress(0f);
        }
    }
}
