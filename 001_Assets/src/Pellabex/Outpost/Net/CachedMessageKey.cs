namespace Pellabex.Outpost.Net {

    /// <summary>
    /// Keys of the messages the TatamiClient builds once and resends as they are (no allocation while playing).
    /// </summary>
    public enum CachedMessageKey {
        /// <summary>
        /// Only messages whose bytes never change fit here: each key stands for one fixed byte
        /// array.
        /// </summary>
        Ping,
        Pong,
        Ready,
        LeftDown,
        LeftUp,
        RightDown,
        RightUp
    }
}
