/*
 * Places a map object on the logical layer; it never snaps to the grid or rotation, and snaps
 * height unless overridden.
 */
using Pellabex.Outpost.Levels.Data;

namespace Pellabex.Outpost.Levels
{
    public class LogicalObject : AbstractMapObject, IGridObject
    {
        public override LayerType LayerType => LayerType.Logical;
        public bool SnapToGrid => false;
        public virtual bool SnapY => true;
        public bool SnapRotation => false;
    }
}
