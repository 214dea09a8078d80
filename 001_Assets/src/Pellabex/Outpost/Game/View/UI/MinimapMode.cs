namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// How MinimapView shows the map: not at all, full screen, or as the small corner map.
    /// </summary>
    public enum MinimapMode
    {
        /// <summary>
        /// Zero value, so MinimapView starts here and its first SetMode(Small) always applies.
        /// </summary>
        None,
        Big,
        Small
    }
}
