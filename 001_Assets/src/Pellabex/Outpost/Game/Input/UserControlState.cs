namespace Pellabex.Outpost.Game.Input
{
    /// <summary>
    /// What happened to a control; sent as a byte in user control messages (Down = 1 and Up = 2 as in the cached move messages).
    /// </summary>
    public enum UserControlState : byte
    {
        /// <summary>
        /// Values travel as bytes, so existing numbers must stay fixed.
        /// </summary>
        None = 0,
        Down = 1,
        Up = 2,
        Drag = 3,
        Update = 4
    }
}
