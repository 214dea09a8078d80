namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// Index into GraphicLevels.fpsTargetValues (two entries).
    /// </summary>
    public enum GraphicFpsTarget
    {
        /// <summary>
        /// Low is 0 and High is 1, matching the two array slots.
        /// </summary>
        Low,
        High
    }
}
