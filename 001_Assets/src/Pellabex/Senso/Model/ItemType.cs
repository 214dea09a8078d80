namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Kind of a pickup item. Parsed by name from CMItem.ItemType; sent as a byte on the wire.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// None is the default value. Mercenary.RemoveItems passes it to ItemUtils.CreateItem for
        /// the random drop on death.
        /// </summary>
        None,
        Weapon,
        Ammo,
        Health,
        Armor,
        SpecialAmmo,
        Battery,
        Supply,
        Flare
    }
}
