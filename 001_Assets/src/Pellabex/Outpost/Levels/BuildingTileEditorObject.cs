/*
 * Editor marker for a building tile that snaps to the grid and its height but keeps free rotation.
 */
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
	public class BuildingTileEditorObject : MonoBehaviour, IGridObject
	{
		public int Flag;

		public bool SnapToGrid => true;

		public bool SnapY => true;

		public bool SnapRotation => false;
	}
}
