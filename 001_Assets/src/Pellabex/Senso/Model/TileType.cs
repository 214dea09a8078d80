namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Meaning of Tile.Type. Building and canopy tiles carry their building/canopy number in Tile.Subtype; loot tiles mark
    /// where the survival game spawns loot at start ("Potential" with a 70% chance, "Forced" always), crate tiles keep the
    /// crate type in the low four bits of Tile.Subtype.
    /// </summary>
    public enum TileType : byte
    {
        /// <summary>
        /// None is also what a zero-filled Tile holds, so BuildingId and CanopyId are 0 for it.
        /// </summary>
        None = 0,
        /// <summary>
        /// Compared as a byte against Tile.Type read from map files, so renumbering changes how
        /// those files read.
        /// </summary>
        Building = 1,
        Canopy = 2,
        PotentialCrate = 3,
        ForcedCrate = 4,
        PotentialWeapon = 5,
        ForcedWeapon = 6,
        PotentialAmmo = 7,
        ForcedAmmo = 8,
        PotentialHealth = 9,
        ForcedHealth = 10,
        PotentialArmor = 11,
        ForcedArmor = 12,
        PotentialSpecialCharge = 13,
        ForcedSpecialCharge = 14
    }
}
