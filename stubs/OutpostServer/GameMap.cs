// Stand-in for the Outpost backend (game server not rebuilt): a map of the data folder. A map is written there as rows of
// characters (row i is z = i, column j is x = j) and a legend giving each character's tile; it is served in the binary
// format the client's MapReader reads (little-endian: i32 Width, i32 Height, Width x Height tiles with x outer and z inner,
// each Walkable, Cover, Breakable (bools), Regeneration, Height, Type, Subtype, Extra (bytes); i32 count + spawn areas
// (bool Initial, u8 TeamIndex, u8 Type, Point Position, Point Size); i32 count + drop targets (u8 Type, Point, Point);
// the border tile). The tutorial's map (training.map) is read by the client's SerializationUtils instead: it is served as
// the model's Map (read back from those bytes by the model's MapReader) written by BinaryFormatter. The match simulation
// asks it which tiles can be walked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Pellabex.Senso.Utils;

namespace OutpostServer
{
    public struct MapTile
    {
        public bool Walkable, Cover, Breakable;
        public byte Regeneration, Height, Type, Subtype, Extra;
    }

    public class MapArea
    {
        public bool Initial;
        public byte TeamIndex, Type;
        public float[] Position = new float[3], Size = new float[3];
    }

    public sealed class GameMap
    {
        private class MapSource
        {
            public Dictionary<string, MapTile> Legend;
            public string[] Rows;
            public MapArea[] SpawnAreas = Array.Empty<MapArea>();
            public MapArea[] DropTargets = Array.Empty<MapArea>();
            public MapTile BorderTile;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public MapTile[,] Tiles { get; private set; }
        public MapArea[] SpawnAreas { get; private set; }
        public MapArea[] DropTargets { get; private set; }
        public MapTile BorderTile { get; private set; }
        public byte[] Bytes { get; private set; }

        // The map in SerializationUtils' format (BinaryFormatter over the model's Map), as GameController reads training.map
        public byte[] FormattedBytes()
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, MapReader.Deserialize(Bytes));
                return stream.ToArray();
            }
        }

        public static GameMap FromJson(string json)
        {
            MapSource source = Json.Read<MapSource>(json);
            var map = new GameMap
            {
                Height = source.Rows.Length,
                Width = source.Rows.Max(r => r.Length),
                SpawnAreas = source.SpawnAreas,
                DropTargets = source.DropTargets,
                BorderTile = source.BorderTile
            };

            map.Tiles = new MapTile[map.Width, map.Height];
            for (int z = 0; z < map.Height; z++)
            {
                for (int x = 0; x < map.Width; x++)
                {
                    string symbol = x < source.Rows[z].Length ? source.Rows[z][x].ToString() : "#";
                    if (!source.Legend.TryGetValue(symbol, out MapTile tile))
                    {
                        throw new InvalidDataException($"map symbol '{symbol}' missing from the legend");
                    }

                    map.Tiles[x, z] = tile;
                }
            }

            map.Bytes = map.Serialize();
            return map;
        }

        public bool IsWalkable(float x, float z)
        {
            int tx = (int)Math.Floor(x), tz = (int)Math.Floor(z);
            return tx >= 0 && tz >= 0 && tx < Width && tz < Height && Tiles[tx, tz].Walkable;
        }

        // Walkable tile centres, the places where mercenaries may be put
        public List<(float X, float Z)> WalkableCentres()
        {
            var list = new List<(float, float)>();
            for (int x = 0; x < Width; x++)
            {
                for (int z = 0; z < Height; z++)
                {
                    if (Tiles[x, z].Walkable)
                    {
                        list.Add((x + 0.5f, z + 0.5f));
                    }
                }
            }

            return list;
        }

        // The walkable tile centre nearest to a point
        public (float X, float Z) NearestWalkable(float x, float z) =>
            WalkableCentres().OrderBy(c => (c.X - x) * (c.X - x) + (c.Z - z) * (c.Z - z)).First();

        private byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Width);
                writer.Write(Height);
                for (int x = 0; x < Width; x++)
                {
                    for (int z = 0; z < Height; z++)
                    {
                        Write(writer, Tiles[x, z]);
                    }
                }

                writer.Write(SpawnAreas.Length);
                foreach (MapArea area in SpawnAreas)
                {
                    writer.Write(area.Initial);
                    writer.Write(area.TeamIndex);
                    writer.Write(area.Type);
                    WritePoint(writer, area.Position);
                    WritePoint(writer, area.Size);
                }

                writer.Write(DropTargets.Length);
                foreach (MapArea target in DropTargets)
                {
                    writer.Write(target.Type);
                    WritePoint(writer, target.Position);
                    WritePoint(writer, target.Size);
                }

                Write(writer, BorderTile);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static void Write(BinaryWriter writer, MapTile tile)
        {
            writer.Write(tile.Walkable);
            writer.Write(tile.Cover);
            writer.Write(tile.Breakable);
            writer.Write(tile.Regeneration);
            writer.Write(tile.Height);
            writer.Write(tile.Type);
            writer.Write(tile.Subtype);
            writer.Write(tile.Extra);
        }

        private static void WritePoint(BinaryWriter writer, float[] point)
        {
            for (int i = 0; i < 3; i++)
            {
                writer.Write(point != null && i < point.Length ? point[i] : 0f);
            }
        }
    }
}
