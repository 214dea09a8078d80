/*
 * Copies each frame the attached camera renders into the destination through the tone-map
 * material, in edit mode too, and logs a line per frame.
 */
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class ToneMapPostEffect : MonoBehaviour
    {
        [SerializeField]
        private Material toneMapMaterial;

        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            Debug.Log("<color=cyan>ToneMapPostEffect</color>");
            UnityEngine.Graphics.Blit(src, dest, toneMapMaterial);
        }
    }
}
