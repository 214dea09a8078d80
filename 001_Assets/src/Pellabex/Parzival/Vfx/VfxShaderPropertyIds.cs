using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Property ids (Shader.PropertyToID) of the VFX shader properties that are set every frame, so the names of
    /// VfxShaderProperties are hashed once.
    /// </summary>
    public static class VfxShaderPropertyIds
    {
        /// <summary>
        /// Initialised on first use of the class; the ids stay the same for the whole run, so they
        /// can be kept here.
        /// </summary>
        public static readonly int MainTexST = Shader.PropertyToID(VfxShaderProperties.MainTexST);
        public static readonly int AlphaOneTexST = Shader.PropertyToID(VfxShaderProperties.AlphaOneTexST);
        public static readonly int AlphaTwoTexST = Shader.PropertyToID(VfxShaderProperties.AlphaTwoTexST);
        public static readonly int AlphaThreeTexST = Shader.PropertyToID(VfxShaderProperties.AlphaThreeTexST);
        public static readonly int AlphaDepth = Shader.PropertyToID(VfxShaderProperties.AlphaDepth);
        public static readonly int AlphaLutTex = Shader.PropertyToID(VfxShaderProperties.AlphaLutTex);
        public static readonly int Blend = Shader.PropertyToID(VfxShaderProperties.Blend);
        public static readonly int Emission = Shader.PropertyToID(VfxShaderProperties.Emission);
    }
}
