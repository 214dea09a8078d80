/*
 * A building tile that produces a tile record for each cell of its byte pattern and shows or hides
 * its roof renderer.
 */
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    public class BuildingTileObject : PhysicalObject
    {
        [SerializeField]
        public byte[] Pattern;
        [SerializeField]
        public int PatternWidth;
        [SerializeField]
        public int PatternDepth;
        [SerializeField]
        private Transform roof;

        /// <summary>
        /// Starts from TileData and ORs only the low four bits of Pattern[index] into Extra; for
        /// example, a pattern byte of 0x3A adds 0x0A. It then marks the tile unwalkable with the
        /// given type. The index must lie within Pattern.
        /// </summary>
        public Senso.Model.Tile SerializeFor(int index, byte type)
        {
            Senso.Model.Tile tile = TileData;
            byte extra = Pattern[index];
            tile.Extra |= (byte)(extra & 0x000F);
            tile.Walkable = false;
            tile.Type = type;
            return tile;
        }

        public void SetOpaque()
        {
            roof.GetComponent<Renderer>().enabled = true;
        }

        public void SetTransparent(bool force)
        {
            roof.GetComponent<Renderer>().enabled = false;
        }
    }
}
