namespace Pellabex.Outpost.Graphics
{
    /// <summary>
    /// Names of the properties of the game's own shaders that the code sets (materials, property blocks, globals).
    /// </summary>
    public static class ShaderProperties
    {
        /// <summary>
        /// Passed as names, so Unity looks up each one on every set. A name the shader lacks is
        /// stored on the material but has no effect.
        /// </summary>
        public static readonly string Color = "_Color";
        public static readonly string Alpha = "_Alpha";
        public static readonly string Depth = "_Depth";
        public static readonly string UseSpecMap = "_UseSpecMap";
        public static readonly string UsePixelLight = "_UsePixelLight";
        public static readonly string OutlineThickness = "_OutlineThickness";
        public static readonly string ReticleColor = "_ReticleColor";
        public static readonly string ScaleOffset = "_ScaleOffset";
    }
}
