/*
 * Rebuilds a Map from bytes laid out as two int32 sizes, then width×height tiles with x outer, a
 * counted list of spawn areas, a counted list of drop-target shapes, and finally the border tile.
 * For example, a 2×3 map with no spawn areas or targets takes 4+4+6×8+4+4+8 = 72 bytes.
 */
using System.IO;
using Pellabex.Senso.Model;

namespace Pellabex.Senso.Utils
{
	public static class MapReader
	{
		public static Map Deserialize(byte[] data)
		{
			var map = new Map();

			using (var ms = new MemoryStream(data))
			using (var br = new BinaryReader(ms))
			{
				map.Width = br.ReadInt32();
				map.Height = br.ReadInt32();
				map.Tiles = new Tile[map.Width, map.Height];

				for (ulong i = 0; i < (ulong)map.Width; i++)
				{
					for (ulong j = 0; j < (ulong)map.Height; j++)
						map.Tiles[i, j] = br.ReadTile();
				}

				int spawnAreaCount = br.ReadInt32();
				map.SpawnAreas = new SpawnArea[spawnAreaCount];
				for (ulong i = 0; i < (ulong)spawnAreaCount; i++)
					map.SpawnAreas[i] = br.ReadSpawnArea();

				int dropTargetCount = br.ReadInt32();
				map.DropTargets = new Shape[dropTargetCount];
				for (ulong i = 0; i < (ulong)dropTargetCount; i++)
					map.DropTargets[i] = br.ReadShape();

				map.BorderTile = br.ReadTile();
			}

			return map;
		}
	}
}
