namespace Pellabex.Outpost.Model
{
    /// <summary>
    /// Where a crate (Reward) is on its way to being opened: locked in its slot, unlocking (counting down to its
    /// unlock end date) or unlocked and ready to open.
    /// </summary>
    public enum RewardState
    {
        /// <summary>
        /// Default is 0, the state of a crate with no unlock end date.
        /// </summary>
        Default,
        Unlocking,
        Unlocked
    }
}
