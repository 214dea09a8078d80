using System;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// One cell of the map grid, as stored in the .map file (8 bytes). A value type: the world keeps copies of destroyed tiles to restore them.
    /// Height is in 1/16 units; Extra holds the wall bitmask of building tiles (1, 2, 4, 8).
    /// </summary>
    [Serializable]
    public struct Tile
    {
        /// <summary>
        /// Walkable is not the last word for building tiles: World.IsTileWalkable lets a building
        /// tile without wall bits through even when this is false.
        /// </summary>
        public bool Walkable;
        public bool Cover;
        public bool Breakable;
        public byte Regeneration;
        /// <summary>
        /// Zero counts as walkable for callers that allow water; World.DestroyTile sets it to zero.
        /// </summary>
        public byte Height;
        public byte Type;
        public byte Subtype;
        /// <summary>
        /// Any of the low four bits set marks a building tile as a corner for World.IsTileWalkable.
        /// </summary>
        public byte Extra;

        /// <summary>
        /// Number of the building this tile belongs to (1..255), 0 when it is not a building tile
        /// </summary>
        public int BuildingId
        {
            get { return Type == (byte)TileType.Building ? Subtype : 0; }
        }

        /// <summary>
        /// Number of the canopy (roof that hides what is under it) this tile belongs to (1..255), 0 when it has none
        /// </summary>
        public int CanopyId
        {
            get { return Type == (byte)TileType.Canopy ? Subtype : 0; }
        }
    }
}
