namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// The values of CMWeapon.Calibre (an int in the config): 0 is a weapon that uses no ammunition (melee, specials),
    /// the others share the light, medium and heavy ammunition boxes.
    /// </summary>
    public enum WeaponCalibre
    {
        /// <summary>
        /// Zero is the default of an unset int, so a missing calibre reads as None.
        /// </summary>
        None = 0,
        Light = 1,
        Medium = 2,
        Heavy = 3
    }
}
