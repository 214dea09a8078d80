namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// Which fire helper (aiming reticle) a mercenary view shows: the primary weapon's, the special weapon's, or the
    /// flare launcher's.
    /// </summary>
    public enum FireHelperType
    {
        Default,
        Special,
        Flare
    }
}
