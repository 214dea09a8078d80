/*
 * Scrolls up to three alpha texture layers of a renderer by changing their tiling and offset
 * vectors in a MaterialPropertyBlock. Start copies the shared material's three vectors into the
 * block. It also flags each layer whose speed coefficients are not both zero. Each Update
 * subtracts actualSpeed times the coefficients from each flagged layer's offset. The block is
 * applied only when some layer changed. SetMovementpeed lets other code replace the speed after
 * Start.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [RequireComponent(typeof(Renderer))]
    public class VfxShaderAlphaController : MonoBehaviour
    {
        private Renderer vfxRenderer;
        private Material vfxRendererMaterial;
        private MaterialPropertyBlock materialPropertyBlock;

        [SerializeField]
        private Vector2 speedCoeffLayerOne;

        [SerializeField]
        private Vector2 speedCoeffLayerTwo;

        [SerializeField]
        private Vector2 speedCoeffLayerThree;

        [SerializeField]
        private float speed;

        /// <summary>
        /// Set from speed in Start, so a value passed to SetMovementpeed before Start is
        /// overwritten there.
        /// </summary>
        private float actualSpeed;

        private bool updateAlphaOne;
        private bool updateAlphaTwo;
        private bool updateAlphaThree;

        /// <summary>
        /// The value is applied as a step per frame, not per second.
        /// </summary>
        public void SetMovementpeed(float speed)
        {
            actualSpeed = speed;
        }

        private void Start()
        {
            actualSpeed = speed;
            vfxRenderer = GetComponent<Renderer>();
            // Only read for starting values; nothing here writes to the shared material, so other
            // renderers using it are unaffected.
            vfxRendererMaterial = vfxRenderer.sharedMaterial;
            materialPropertyBlock = new MaterialPropertyBlock();

            materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaOneTexST,
                vfxRendererMaterial.GetVector(VfxShaderPropertyIds.AlphaOneTexST));

            materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaTwoTexST,
                vfxRendererMaterial.GetVector(VfxShaderPropertyIds.AlphaTwoTexST));

            materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaThreeTexST,
                vfxRendererMaterial.GetVector(VfxShaderPropertyIds.AlphaThreeTexST));

            // Unflagged layers are never touched, and when none is flagged Update never applies
            // the block.
            updateAlphaOne = speedCoeffLayerOne.x != 0f || speedCoeffLayerOne.y != 0f;
            updateAlphaTwo = speedCoeffLayerTwo.x != 0f || speedCoeffLayerTwo.y != 0f;
            updateAlphaThree = speedCoeffLayerThree.x != 0f || speedCoeffLayerThree.y != 0f;
        }

        private void Update()
        {
            // Marks that at least one layer changed this frame.
            var material = false;

            if (updateAlphaOne)
            {
                material = true;
                var alphaOneTexST = materialPropertyBlock.GetVector(VfxShaderPropertyIds.AlphaOneTexST);
                // Not scaled by deltaTime: speed 0.01 and coefficient (1, 0) move z by 0.01 each
                // frame, 0.6 per second at 60 fps.
                alphaOneTexST.z -= actualSpeed * speedCoeffLayerOne.x;
                alphaOneTexST.w -= actualSpeed * speedCoeffLayerOne.y;
                materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaOneTexST, alphaOneTexST);
            }

            if (updateAlphaTwo)
            {
                material = true;
                var alphaTwoTexST = materialPropertyBlock.GetVector(VfxShaderPropertyIds.AlphaTwoTexST);
                alphaTwoTexST.z -= actualSpeed * speedCoeffLayerTwo.x;
                alphaTwoTexST.w -= actualSpeed * speedCoeffLayerTwo.y;
                materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaTwoTexST, alphaTwoTexST);
            }

            if (updateAlphaThree)
            {
                material = true;
                var alphaThreeTexST = materialPropertyBlock.GetVector(VfxShaderPropertyIds.AlphaThreeTexST);
                alphaThreeTexST.z -= actualSpeed * speedCoeffLayerThree.x;
                alphaThreeTexST.w -= actualSpeed * speedCoeffLayerThree.y;
                materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaThreeTexST, alphaThreeTexST);
            }

            if (!material)
            {
                return;
            }

            // The block holds all three vectors copied in Start, so unflagged layers keep the
            // material's values on this renderer.
            vfxRenderer.SetPropertyBlock(materialPropertyBlock);
        }
    }
}
