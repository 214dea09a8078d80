namespace Pellabex.Outpost.Graphics
{
    /// <summary>
    /// Keywords of the game's own shaders that the code switches on materials.
    /// </summary>
    public static class ShaderKeywords
    {
        /// <summary>
        /// Each string must match a keyword the shaders declare, or switching it changes nothing.
        /// </summary>
        public static readonly string PixelLight = "PIXEL_LIGHT";
        public static readonly string SpecGlossMapOn = "_SPECGLOSSMAP_ON";
        public static readonly string OutpostMercenaryGlowOn = "OUTPOST_MERCENARY_GLOW_ON";
        public static readonly string OutpostItemGlowOn = "OUTPOST_ITEM_GLOW_ON";
    }
}
