namespace Pellabex.Senso.Model
{
    /// <summary>
    /// How the user takes part in a game: playing a mercenary, observing (bets, votes, chat), or watching after the own mercenary died.
    /// </summary>
    public enum GameUserMode
    {
        /// <summary>
        /// Player is the default value of an unset field.
        /// </summary>
        Player,
        Observer,
        Ghost
    }
}
