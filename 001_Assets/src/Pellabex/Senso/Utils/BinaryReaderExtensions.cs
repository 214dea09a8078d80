/*
 * Reads map records from a binary stream field by field, in the same order MapWriter writes them,
 * so the two must change together. MapReader builds a whole Map from these methods.
 */
using System.IO;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;

namespace Pellabex.Senso.Utils
{
	public static class BinaryReaderExtensions
	{
		/// <summary>
		/// Reads three four-byte floats, 12 bytes in all.
		/// </summary>
		public static Point ReadPoint(this BinaryReader binaryReader)
		{
			return new Point(
				binaryReader.ReadSingle(),                            // X
				binaryReader.ReadSingle(),                            // Y
				binaryReader.ReadSingle());                           // Z
		}

		/// <summary>
		/// Reads three booleans then five bytes, 8 bytes per tile. BuildingId is not part of the
		/// record and is left at its default.
		/// </summary>
		public static Tile ReadTile(this BinaryReader binaryReader)
		{
			return new Tile
			{
				Walkable = binaryReader.ReadBoolean(),                // Walkable
				Cover = binaryReader.ReadBoolean(),                   // Cover
				Breakable = binaryReader.ReadBoolean(),               // Breakable
				Regeneration = binaryReader.ReadByte(),               // Regeneration
				Height = binaryReader.ReadByte(), 			          // Height
				Type = binaryReader.ReadByte(),			     	  // Type
				Subtype = binaryReader.ReadByte(), 		              // Subtype
				Extra = binaryReader.ReadByte()                       // Extra
			};
		}

		/// <summary>
		/// Reads one type byte and two points, 25 bytes in all.
		/// </summary>
		public static Shape ReadShape(this BinaryReader binaryReader)
		{
			return new Shape
			{
				Type = binaryReader.ReadByte(),                       // Type
				Position = ReadPoint(binaryReader),                   // Position
				Size = ReadPoint(binaryReader)                        // Size
			};
		}

		/// <summary>
		/// Reads flag, team index and type bytes, then two points, 27 bytes in all. Team index 255
		/// is the value World shares with every team.
		/// </summary>
		public static SpawnArea ReadSpawnArea(this BinaryReader binaryReader)
		{
			return new SpawnArea
			{
				Initial = binaryReader.ReadBoolean(),                 // Initial
				TeamIndex = binaryReader.ReadByte(),                  // TeamIndex
				Type = binaryReader.ReadByte(),                       // Type
				Position = ReadPoint(binaryReader),                   // Position
				Size = ReadPoint(binaryReader)                        // Size
			};
		}
	}
}
