/*
 * Map object on the road layer; as a grid object, it reports that position, Y and rotation all
 * snap.
 */
using Pellabex.Outpost.Levels;
using Pellabex.Outpost.Levels.Data;

namespace Pellabex.Outpost.Game.View
{
    public class RoadObject : AbstractMapObject, IGridObject
    {
        public int TileSize;

        public override LayerType LayerType =>
            LayerType.Road;

        public bool SnapToGrid => true;

        public bool SnapY => true;

        public bool SnapRotation => true;
    }
}
