namespace Pellabex.Parzival.UI
{
    /// <summary>
    /// How a HintMessageView moves on: Normal (the tutorial's TapToClose) waits for a tap ("tap to continue" shown),
    /// AutoClose goes on by itself after a few seconds, Persistent shows no tap prompt and is closed by its caller.
    /// </summary>
    public enum HintMessageType
    {
        Normal,
        AutoClose,
        /// <summary>
        /// TapToClose is an alias with the same value as Normal, so the two compare equal.
        /// </summary>
        TapToClose = Normal,
        /// <summary>
        /// Persistent is 2, written as AutoClose + 1 so that it stays right after AutoClose.
        /// </summary>
        Persistent = AutoClose + 1
    }
}
