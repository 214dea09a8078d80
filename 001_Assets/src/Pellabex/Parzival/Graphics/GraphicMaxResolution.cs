namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// Index into GraphicLevels.resolutionSizes (three entries: the short side of the screen in pixels). Ultra keeps
    /// the native resolution.
    /// </summary>
    public enum GraphicMaxResolution
    {
        Low,
        Medium,
        High,
        /// <summary>
        /// Ultra is 3, one past the three-entry array, so it must not be used as an index.
        /// </summary>
        Ultra
    }
}
