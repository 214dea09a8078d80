namespace Pellabex.Outpost.Game
{
    /// <summary>
    /// Life cycle of the game controller, in order (code compares with &lt; Matched).
    /// </summary>
    public enum GameControllerState
    {
        /// <summary>
        /// Inserting or reordering values changes every ordered comparison against these states.
        /// </summary>
        None,
        Initial,
        Matchmaking,
        Matched,
        Started,
        Finished,
        Cancelled,
        Destroyed
    }
}
