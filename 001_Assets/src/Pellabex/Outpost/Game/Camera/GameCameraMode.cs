namespace Pellabex.Outpost.Game.Camera
{
    /// <summary>
    /// Target: the camera follows its target transform. Free: it stays where it is moved, within the map bounds.
    /// </summary>
    public enum GameCameraMode
    {
        /// <summary>
        /// Target is listed first, so it is the value an unset GameCameraMode field holds.
        /// </summary>
        Target,
        Free
    }
}
