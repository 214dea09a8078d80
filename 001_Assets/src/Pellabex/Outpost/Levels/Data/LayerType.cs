namespace Pellabex.Outpost.Levels.Data
{
    /// <summary>
    /// The layer of the level editor a map object belongs to: Physical objects become tiles of the map (walls,
    /// buildings), Logical objects only mark places, Road objects are snapped road pieces.
    /// </summary>
    public enum LayerType
    {
        /// <summary>
        /// Values follow declaration order (0, 1, 2), so inserting a member renumbers the ones
        /// after it.
        /// </summary>
        Physical,
        Logical,
        Road
    }
}
