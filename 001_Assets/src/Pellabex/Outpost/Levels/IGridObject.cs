namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// How the level editor places an object on the tile grid: snapped to whole tiles, put down on the ground (Y), and
    /// turned in quarter turns.
    /// </summary>
    public interface IGridObject
    {
        /// <summary>
        /// Each flag stands alone; an object may snap position but not rotation.
        /// </summary>
        bool SnapToGrid { get; }

        bool SnapY { get; }

        bool SnapRotation { get; }
    }
}
