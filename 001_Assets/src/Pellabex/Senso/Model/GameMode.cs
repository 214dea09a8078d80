namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Game modes; the numeric value is what quests and game results carry (-1 in a quest means any mode).
    /// </summary>
    public enum GameMode
    {
        /// <summary>
        /// Renumbering would break stored quests and results that carry these numbers.
        /// </summary>
        None = 0,
        Supply = 1,
        Survival = 2,
        Tutorial = 3
    }
}
