namespace Pellabex.Parzival.UI
{
    /// <summary>
    /// How a HintMessageView moves on: Normal waits for a tap ("tap to continue" shown), AutoClose goes on by
    /// itself after a few seconds, TapToClose and Persistent show no tap prompt and are closed by their caller.
    /// </summary>
    public enum HintMessageType
    {
        Normal,
        AutoClose,
        TapToClose,
        Persistent
    }
}
