namespace Pellabex.Outpost.Game.Camera
{
    /// <summary>
    /// How ShakeModifier moves the camera: Auto is a noisy shake at constant amplitude, Explosion a cosine shake that
    /// dies away with FallOff.
    /// </summary>
    public enum ShakeMode
    {
        /// <summary>
        /// Auto is the default of Shake's mode parameter and of the mode field before any Shake
        /// call.
        /// </summary>
        Auto,
        Explosion
    }
}
