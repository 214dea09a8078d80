namespace Pellabex.Outpost.Net {

    /// <summary>
    /// Connection state of the TatamiClient, in the order the handshake goes through them (Idle, the default, is required to connect).
    /// </summary>
    public enum TatamiClientState {
        Idle,
        Connecting,
        WaitingHandshakeTokenViaTcp,
        SendingHandshakeTokenViaUdp,
        /// <summary>
        /// Entered when HandshakeResult arrives; the client raises Connected at this point.
        /// </summary>
        Unauthenticated,
        Authenticating,
        Authenticated
    }
}
