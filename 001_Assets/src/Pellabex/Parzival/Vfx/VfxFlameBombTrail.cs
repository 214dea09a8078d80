/*
 * A trail effect that scrolls two alpha texture layers as it moves and fades out when stopped.
 * Start copies the material's tiling and offset vectors into a property block. Each Update shifts
 * the two alpha layers' z offsets by the distance travelled. InternalStop runs FadeOut through the
 * CoroutineManager, which raises the alpha depth from alphaBase to alphaMax over fadeOutDuration
 * and then sets Destroyed. InternalReset restores alphaBase, clears the trail and cancels the
 * fade.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxFlameBombTrail : VfxDestroyable
    {
        /// <summary>
        /// Static per type: only the first Awake of any instance starts and at once stops a fade
        /// routine.
        /// </summary>
        private static bool fadeRoutineInitialised;

        [SerializeField]
        private float alphaBase;

        [SerializeField]
        private float alphaMax;

        [SerializeField]
        private float fadeOutDuration = 0.2f;

        [SerializeField]
        private float speedAlphaOne = 1f;

        [SerializeField]
        private float speedAlphaTwo = 1f;

        private Coroutine fadeRoutine;

        /// <summary>
        /// Kept across stops and set back to zero only by InternalReset, so a second stop without a
        /// reset skips the fade loop and sets Destroyed at once.
        /// </summary>
        private float fadeOutTime;

        private TrailRenderer trailRenderer;

        private Vector3 lastPosition;
        private MaterialPropertyBlock propertyBlock;

        private void Awake()
        {
            propertyBlock = new MaterialPropertyBlock();
            // There is no RequireComponent here, so a TrailRenderer has to be on the same object.
            trailRenderer = GetComponent<TrailRenderer>();
            if (!fadeRoutineInitialised)
            {
                fadeRoutineInitialised = true;
                CreateFadeRoutine();
                StopFadeRoutine();
            }
        }

        private void Start()
        {
            // Seeding the block from the material's authored vectors makes the scrolling below
            // start from those offsets.
            propertyBlock.SetVector(VfxShaderPropertyIds.MainTexST,
                trailRenderer.material.GetVector(VfxShaderPropertyIds.MainTexST));
            propertyBlock.SetVector(VfxShaderPropertyIds.AlphaOneTexST,
                trailRenderer.material.GetVector(VfxShaderPropertyIds.AlphaOneTexST));
            propertyBlock.SetVector(VfxShaderPropertyIds.AlphaTwoTexST,
                trailRenderer.material.GetVector(VfxShaderPropertyIds.AlphaTwoTexST));
        }

        private void OnDestroy()
        {
            StopFadeRoutine();
        }

        private void Update()
        {
            var distance = transform.position - lastPosition;

            var magnitude = distance.magnitude;
            magnitude = magnitude <= 0f ? -0f : magnitude;
            var alphaOne = propertyBlock.GetVector(VfxShaderPropertyIds.AlphaOneTexST);
            var alphaTwo = propertyBlock.GetVector(VfxShaderPropertyIds.AlphaTwoTexST);
            // The offset moves by distance × x tiling × speed; moving 0.5 units with tiling 2 and
            // speed 1 subtracts 1 from z.
            alphaOne.z -= magnitude * alphaOne.x * speedAlphaOne;
            alphaTwo.z -= magnitude * alphaTwo.x * speedAlphaTwo;
            propertyBlock.SetVector(VfxShaderPropertyIds.AlphaOneTexST, alphaOne);
            propertyBlock.SetVector(VfxShaderPropertyIds.AlphaTwoTexST, alphaTwo);
            // The property block carries the scrolled offsets for this renderer only, while alpha
            // depth is written through trailRenderer.material.
            trailRenderer.SetPropertyBlock(propertyBlock);

            lastPosition = transform.position;
        }

        protected override void InternalStop()
        {
            StopFadeRoutine();
            CreateFadeRoutine();
        }

        private void CreateFadeRoutine()
        {
            fadeRoutine = CoroutineManager.Instance.StartExternalCoroutine(FadeOut());
        }

        protected override void InternalReset()
        {
            // The fade starts from this value, and InternalReset is the only place that puts it
            // back.
            trailRenderer.material.SetFloat(VfxShaderPropertyIds.AlphaDepth, alphaBase);

            fadeOutTime = 0f;

            trailRenderer.Clear();

            StopFadeRoutine();
        }

        private void StopFadeRoutine()
        {
            if (fadeRoutine != null)
            {
                CoroutineManager.Instance?.StopExternalCoroutine(fadeRoutine);
            }

            fadeRoutine = null;
        }

        private IEnumerator FadeOut()
        {
            while (fadeOutTime < fadeOutDuration)
            {
                fadeOutTime += UnityEngine.Time.deltaTime;
                // With duration 0.2, after 0.05 s the ratio is 0.75, so the depth is alphaBase +
                // 0.25·(alphaMax − alphaBase); it reaches alphaMax when the ratio clamps to 0.
                var lifeTimeRatio = Mathf.Clamp01(1f - fadeOutTime / fadeOutDuration);

                trailRenderer.material.SetFloat(VfxShaderPropertyIds.AlphaDepth,
                    alphaBase + ((1f - lifeTimeRatio) * (alphaMax - alphaBase)));

                yield return null;
            }

            Destroyed = true;
        }
    }
}
