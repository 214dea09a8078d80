namespace Pellabex.Outpost.Bootstrap
{
    /// <summary>
    /// The states of BootstrapManager.ProcessLogin: check the platform credentials with the server, log in with
    /// them, then with the id and uid kept on the device, and create a new user when nothing matched. The conflict
    /// states are reached when the platform account and the device's user differ.
    /// </summary>
    public enum LoginState
    {
        /// <summary>
        /// The state before ProcessLogin starts. Logged is the end state.
        /// </summary>
        Default,
        CheckPlatformCredentials,
        PlatformCredentials,
        IdUid,
        LocalUserConflict,
        LocalUserConflictResolved,
        PlatformUserConflictResolved,
        Logged
    }
}
