using Pellabex.Outpost.Levels.Data;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// A map object of the Physical layer: it stands on tiles of the map, and TileData is the tile it writes there
    /// (walkable, cover, height...). RuntimeTileManager lists them by the tiles they cover.
    /// </summary>
    public class PhysicalObject : AbstractMapObject
    {
        /// <summary>
        /// Written as is on the object's rounded tile, unless the object is a building that got an
        /// id, which stamps its pattern instead.
        /// </summary>
        [SerializeField]
        public Senso.Model.Tile TileData;

        public override LayerType LayerType => LayerType.Physical;
    }
}
