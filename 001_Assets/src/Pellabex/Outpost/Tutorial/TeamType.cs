namespace Pellabex.Outpost.Tutorial
{
    /// <summary>
    /// Team indices of the offline tutorial: the user's mercenary and the scripted bots.
    /// </summary>
    public enum TeamType
    {
        /// <summary>
        /// Passed as the int team index to the Mercenary constructor in the tutorial.
        /// </summary>
        User = 0,
        Bots = 1
    }
}
