namespace Pellabex.Outpost.Game.Input
{
    /// <summary>
    /// An input control of the game; sent as a byte in user control messages (Left = 1 and Right = 2 are the cached move buttons).
    /// </summary>
    public enum UserControl : byte
    {
        /// <summary>
        /// Explicit values are the bytes sent on the wire; renumbering breaks messages.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2,
        Pointer = 3,
        Joystick = 4,
        SecondaryJoystick = 5,
        SpecialFireButton = 6,
        FallSpeedUpButton = 7,
        ExitVehicleButton = 8
    }
}
