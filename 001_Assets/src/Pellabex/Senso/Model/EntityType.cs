namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Kind of an entity; the game keeps one table per kind.
    /// </summary>
    public enum EntityType
    {
        /// <summary>
        /// None is the enum default; Game keeps no table for entities of this type.
        /// </summary>
        None,
        Mercenary,
        Projectile,
        Item,
        Weapon,
        Crate,
        Explosion,
        DropAlert,
        Vehicle
    }
}
