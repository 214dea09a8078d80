namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Phases of a game, in order: waiting for players, countdown before start, short countdown once spawned, playing, finished.
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// Matchmaking is the default value, so a new state field starts here.
        /// </summary>
        Matchmaking,
        Countdown,
        BeginCountdown,
        Playing,
        Finished
    }
}
