namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Result of a game for a user or a team. Win and Lose are +1 and -1 (the code builds them from numbers), Draw sits between them,
    /// None means no result (yet).
    /// </summary>
    public enum GameResult
    {
        Lose = -1,
        Draw = 0,
        Win = 1,
        /// <summary>
        /// None is kept outside the -1 to 1 range used by Lose, Draw and Win.
        /// </summary>
        None = 2
    }
}
