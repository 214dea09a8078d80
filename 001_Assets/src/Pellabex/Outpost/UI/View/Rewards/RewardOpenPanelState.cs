namespace Pellabex.Outpost.UI.View.Rewards
{
    /// <summary>
    /// The steps of RewardOpenPanelView's crate opening, in order: the soft currency card, the hard currency card,
    /// one card per mercenary, the summary, then done.
    /// </summary>
    public enum RewardOpenPanelState
    {
        /// <summary>
        /// State before the first ProcessNext call.
        /// </summary>
        Initial,
        SoftCurrency,
        HardCurrency,
        Mercenaries,
        Summary,
        /// <summary>
        /// Set once the summary flow ends. Background taps are then ignored.
        /// </summary>
        Complete
    }
}
