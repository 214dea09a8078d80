namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// What a CompassView points at: a supply drop area, a team mate or the shrinking zone.
    /// </summary>
    public enum CompassType
    {
        /// <summary>
        /// CompassView only stores the type; it does not change how the arrow moves.
        /// </summary>
        DropArea,
        TeamMate,
        Shrink
    }
}
