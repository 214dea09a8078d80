namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The stages of GameResultPanelView: nothing shown yet, the match results, then the rewards.
    /// </summary>
    public enum GameResultPanelState
    {
        /// <summary>
        /// Lasts until the intro slide-in completes. Accept does nothing in this state.
        /// </summary>
        Initial,
        Results,
        Rewards
    }
}
