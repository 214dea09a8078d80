namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The short screen-edge effects VignetteView can flash (UIManager.ShowVignetteEffect).
    /// </summary>
    public enum VignetteEffect
    {
        /// <summary>
        /// Selects damageImage in VignetteView.ShowEffect. A new value needs its own case there.
        /// </summary>
        Damage
    }
}
