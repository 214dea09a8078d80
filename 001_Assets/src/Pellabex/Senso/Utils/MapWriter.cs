/*
 * Serializes a Map to bytes in exactly the layout MapReader and the BinaryReader extensions read
 * back, so field order in both places must match.
 */
using System;
using System.IO;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;

namespace Pellabex.Senso.Utils
{
	public static class MapWriter
	{
		/// <summary>
		/// bw.Write(...) below resolves to these private overloads because BinaryWriter itself has
		/// no Write for Point, Tile, Shape or SpawnArea.
		/// </summary>
		static void Write(this BinaryWriter binaryWriter, Point point)
		{
			binaryWriter.Write(point.X);                  // X
			binaryWriter.Write(point.Y);                  // Y
			binaryWriter.Write(point.Z);                  // Z
		}

		/// <summary>
		/// Field order matches ReadTile, and BuildingId is not written.
		/// </summary>
		static void Write(this BinaryWriter binaryWriter, Tile tile)
		{
			binaryWriter.Write(tile.Walkable);            // Walkable
			binaryWriter.Write(tile.Cover);               // Cover
			binaryWriter.Write(tile.Breakable);           // Breakable
			binaryWriter.Write(tile.Regeneration);        // Regeneration
			binaryWriter.Write(tile.Height);              // Height
			binaryWriter.Write(tile.Type);                // Type
			binaryWriter.Write(tile.Subtype);             // Subtype
			binaryWriter.Write(tile.Extra);               // Extra
		}

		static void Write(this BinaryWriter binaryWriter, Shape shape)
		{
			binaryWriter.Write(shape.Type);               // Type
			Write(binaryWriter, shape.Position);          // Position
			Write(binaryWriter, shape.Size);              // Size
		}

		static void Write(this BinaryWriter binaryWriter, SpawnArea spawnArea)
		{
			binaryWriter.Write(spawnArea.Initial);        // Initial
			binaryWriter.Write(spawnArea.TeamIndex);      // TeamIndex
			binaryWriter.Write(spawnArea.Type);           // Type
			Write(binaryWriter, spawnArea.Position);      // Position
			Write(binaryWriter, spawnArea.Size);          // Size
		}

		/// <summary>
		/// Width and height are written first because the reader sizes the tile array from them
		/// before reading any tile.
		/// </summary>
		public static byte[] Serialize(Map map)
		{
			using (var ms = new MemoryStream())
			using (var bw = new BinaryWriter(ms))
			{
				// Write map bounds
				bw.Write(map.Width);
				bw.Write(map.Height);

				// Write tiles
				for (var x = 0; x < map.Width; x++)
				{
					// Uses x outer and y inner, the same order in which MapReader fills Tiles[i,
					// j].
					for (var y = 0; y < map.Height; y++)
						bw.Write(map.Tiles[x, y]);
				}

				// Write spawn areas
				var num = map.SpawnAreas.Length;
				// Each list is prefixed with its int32 count, which the reader uses to size its
				// array.
				bw.Write(num);
				for (var i = 0; i < num; i++)
					bw.Write(map.SpawnAreas[i]);

				// Write drop targets
				num = map.DropTargets.Length;
				bw.Write(num);
				for (var i = 0; i < num; i++)
					bw.Write(map.DropTargets[i]);

				bw.Write(map.BorderTile);

				// ToArray returns a copy of the stream contents, so the result stays valid after
				// the using blocks dispose the streams.
				return ms.ToArray();
			}
		}
	}
}
