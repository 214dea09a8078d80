namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Result of a game-end check: nothing changed, the game ended, or the victory countdown started or stopped.
    /// </summary>
    public enum GameEndState
    {
        /// <summary>
        /// None is the default value, reported when the check changed nothing.
        /// </summary>
        None,
        GameEnded,
        CountdownStarted,
        CountdownStopped
    }
}
