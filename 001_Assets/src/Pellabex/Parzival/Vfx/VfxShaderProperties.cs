/*
 * Lists the shader property names used for the Vfx materials as strings, grouped by feature. The
 * groups cover blending, colour and main textures, a second main texture and a gradient LUT. They
 * also cover three alpha layers with their tiling vectors and depth, an alpha mask and a fresnel
 * rim. The rest hold cull and depth state, stencil state, emission and depth offset. Being static
 * readonly rather than const, the values are read from this class at runtime instead of copied
 * into callers.
 */
namespace Pellabex.Parzival.Vfx
{
    public static class VfxShaderProperties
    {
        public static readonly string Mode = "_Mode";
        public static readonly string VfxBlendSrc = "_VfxBlendSrc";
        public static readonly string VfxBlendDst = "_VfxBlendDst";
        public static readonly string VfxBlendOp = "_VfxBlendOp";

        public static readonly string Color = "_Color";

        public static readonly string MainTex = "_MainTex";
        /// <summary>
        /// Unity names a texture's tiling and offset vector by appending "_ST"; x and y hold tiling
        /// and z and w hold offset, which is what gets changed to scroll a texture.
        /// </summary>
        public static readonly string MainTexST = "_MainTex_ST";

        public static readonly string VfxSecondMain = "_VfxSecondMain";
        public static readonly string VfxSecondModeAdd = "_VfxSecondModeAdd";
        public static readonly string MainTexTwo = "_MainTexTwo";

        public static readonly string VfxGradientMap = "_VfxGradientMap";
        public static readonly string LutTex = "_LutTex";

        public static readonly string VfxAlpha = "_VfxAlpha";

        public static readonly string AlphaOneTex = "_AlphaOneTex";
        public static readonly string AlphaTwoTex = "_AlphaTwoTex";
        public static readonly string AlphaThreeTex = "_AlphaThreeTex";
        public static readonly string AlphaOneTexST = "_AlphaOneTex_ST";
        public static readonly string AlphaTwoTexST = "_AlphaTwoTex_ST";
        public static readonly string AlphaThreeTexST = "_AlphaThreeTex_ST";
        public static readonly string AlphaDepth = "_AlphaDepth";
        public static readonly string AlphaFadeRange = "_AlphaFadeRange";

        public static readonly string VfxAlphaMask = "_VfxAlphaMask";
        public static readonly string AlphaMaskTex = "_AlphaMaskTex";
        public static readonly string AlphaMaskTexST = "_AlphaMaskTex_ST";

        public static readonly string VfxFresnelType = "_VfxFresnelType";
        public static readonly string VfxFresnelMode = "_VfxFresnelMode";
        public static readonly string RimStrength = "_RimStrength";
        public static readonly string RimColor = "_RimColor";
        public static readonly string RimLutTex = "_RimLutTex";

        public static readonly string VfxCullMode = "_VfxCullMode";
        public static readonly string VfxZWrite = "_VfxZWrite";
        public static readonly string VfxZTest = "_VfxZTest";

        public static readonly string AlphaLutTex = "_AlphaLutTex";

        public static readonly string VfxStencilRef = "_VfxStencilRef";
        public static readonly string VfxReadMask = "_VfxReadMask";
        public static readonly string VfxWriteMask = "_VfxWriteMask";
        public static readonly string VfxStencilComp = "_VfxStencilComp";
        public static readonly string VfxStencilPass = "_VfxStencilPass";
        public static readonly string VfxStencilFail = "_VfxStencilFail";
        public static readonly string VfxStencilZFail = "_VfxStencilZFail";

        public static readonly string Emission = "_Emission";

        public static readonly string Blend = "_Blend";

        public static readonly string VfxOffsetFactor = "_VfxOffsetFactor";
        public static readonly string VfxOffsetUnits = "_VfxOffsetUnits";
    }
}
