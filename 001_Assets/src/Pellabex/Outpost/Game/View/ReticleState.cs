namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The state of the aiming reticle; ReticleUtils gives each its colour.
    /// </summary>
    public enum ReticleState
    {
        /// <summary>
        /// First member, so default(ReticleState) is Disabled.
        /// </summary>
        Disabled,
        Aiming,
        Firing
    }
}
