namespace Pellabex.Outpost.Game
{
    /// <summary>
    /// Why matchmaking failed: the network (server address, connection, map download), the authentication, or the server cancelled.
    /// </summary>
    public enum MatchmakingErrorType
    {
        /// <summary>
        /// Passed to both EventManager listeners and the MatchmakingError event.
        /// </summary>
        Network,
        Authentication,
        Cancel
    }
}
