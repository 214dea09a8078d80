namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The states of the special weapon button. Inactive is the default (nothing switched yet, so the first
    /// SwitchState(Charging) takes effect); Fired and Inactive are only requested through ControlView, which turns
    /// them into Charging or back to the previous state.
    /// </summary>
    public enum SpecialWeaponButtonViewState
    {
        /// <summary>
        /// Inactive must stay first: as value 0 it is the default of an unassigned field.
        /// </summary>
        Inactive,
        Charging,
        Charged,
        Active,
        Fired,
        Flare
    }
}
