/*
 * Holds the tile grid of one loaded map and answers spatial queries on it: bounds checks, tile
 * lookup with a fixed unwalkable tile outside the grid, spawn and supply-drop points drawn at
 * random from map shapes, and a nearest-walkable search. Spawn areas are grouped by team index
 * when the map is set, and areas with team index 255 are copied into every team's list. Breaking a
 * tile flattens it, raises TileUpdated and, if the tile regenerates, queues it. Update counts
 * queued tiles down and returns the due ones, which the caller hands back to RegenerateTile to
 * restore and dequeue. InitializeSearch must run once before GetNearestWalkable, because the
 * offset tables it fills are static.
 */
using System;
using System.Collections.Generic;
using Pellabex.Senso.Math;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
    public class World
    {
        /// <summary>
        /// Raised by DestroyTile and SetTile after a grid cell changes, with the cell coordinates
        /// and the tile now stored there.
        /// </summary>
        public event TileUpdatedEventHandler TileUpdated;
        public delegate void TileUpdatedEventHandler(World world, int x, int z, Tile tile);

        private Map map;

        private Tile borderTile;
        private int teamCount;
        private int tileRegeneration;

        /// <summary>
        /// Keyed by team index. Key 255 holds the areas open to all teams, and each team key also
        /// receives those areas (see SetMap).
        /// </summary>
        private Dictionary<int, List<SpawnArea>> spawnAreas;
        /// <summary>
        /// Tiles broken by DestroyTile that still wait to be restored; an entry leaves this list
        /// only through RegenerateTile.
        /// </summary>
        private List<RegeneratingTile> regeneratingTiles;
        public string MapName;

        public World(string mapName, Map map, int teamCount, bool randomizeSpawnAreas, int tileRegeneration)
        {
            this.teamCount = teamCount;
            this.tileRegeneration = tileRegeneration;
            // Returned by GetTile for any coordinate outside the grid, so callers see the edge as
            // a solid, unwalkable cell of height 1. This tile is built here and is not taken from
            // the map's own BorderTile.
            this.borderTile = new Tile
            {
                Walkable = false,
                Cover = false,
                Breakable = false,
                Regeneration = 0,
				Height = 1
            };

            SetMap(mapName, map, randomizeSpawnAreas);

            regeneratingTiles = new List<RegeneratingTile>();
        }

        // Used for pathfinding search
        static int[] walkableSearchX;
        static int[] walkableSearchZ;
        /// <summary>
        /// Fills the static offset tables with every (x, z) offset in a square of the given radius,
        /// sorted by Manhattan distance so a scan tries nearer cells first. For example, radius 1
        /// gives 9 offsets: (0,0), then the four at distance 1, then the four corners at distance
        /// 2. List.Sort is not stable, so the order among offsets at equal distance is not fixed.
        /// </summary>
        public static void InitializeSearch(int searchRadius)
        {
            List<DistancePoint> locations = new List<DistancePoint>();
            for (int x = -searchRadius; x <= searchRadius; x++)
            {
                for (int z = -searchRadius; z <= searchRadius; z++)
                {
                    locations.Add(new DistancePoint(x, z, System.Math.Abs(x) + System.Math.Abs(z)));
                }
            }
            locations.Sort(new Comparison<DistancePoint>((x, y) => x.distance.CompareTo(y.distance)));
            walkableSearchX = new int[locations.Count];
            walkableSearchZ = new int[locations.Count];
            for (int i = 0; i < locations.Count; i++)
            {
                walkableSearchX[i] = locations[i].x;
                walkableSearchZ[i] = locations[i].z;
            }

        }

        public Map GetMap()
        {
            return map;
        }

        /// <summary>
        /// Every team index from 0 to teamCount-1 gets a list even when the map has no area for it,
        /// so those keys always exist for the swap below.
        /// </summary>
        private void SetMap(string mapName, Map map, bool randomizeSpawnAreas)
        {
            MapName = mapName;
            this.map = map;

            spawnAreas = new Dictionary<int, List<SpawnArea>>();
            spawnAreas[255] = new List<SpawnArea>();
            for (int j = 0; j < teamCount; j++)
                spawnAreas[j] = new List<SpawnArea>();

            for (int i = 0; i < map.SpawnAreas.Length; i++)
            {
                SpawnArea spawnArea = map.SpawnAreas[i];

                // An area whose team index lies outside 0..teamCount-1 still gets its own list, so
                // GetSpawnPointForTeam can serve that index.
                if (!spawnAreas.ContainsKey(spawnArea.TeamIndex))
                    spawnAreas[spawnArea.TeamIndex] = new List<SpawnArea>();

                spawnAreas[spawnArea.TeamIndex].Add(spawnArea);

                // A 255 area ends up both in the shared 255 list and in every team list.
                if (spawnArea.TeamIndex == 255)
                {
                    for (int j = 0; j < teamCount; j++)
                    {
                        if (spawnAreas.ContainsKey(j))
                            spawnAreas[j].Add(spawnArea);
                    }
                }
            }
			
				// Performs teamCount random swaps of whole team lists. When teamA equals teamB the
				// swap changes nothing, and the shared 255 list is never moved.
				if(randomizeSpawnAreas)
				{
					for (int i = 0; i < teamCount; i++) {
						int teamA = RandomUtils.GetRandom(0, teamCount);
						int teamB = RandomUtils.GetRandom(0, teamCount);
						List<SpawnArea> temp = spawnAreas[teamA];
						spawnAreas[teamA] = spawnAreas[teamB];
						spawnAreas[teamB] = temp;
					}
				}
        }

        /// <summary>
        /// Returns false while map is null, and also for any cell outside 0..Width-1 by
        /// 0..Height-1.
        /// </summary>
        public bool IsLegalPosition(int x, int z)
        {
            return map != null && x >= 0 && z >= 0 && x < map.Width && z < map.Height;
        }

        /// <summary>
        /// Out-of-range coordinates and unbreakable tiles are ignored. A breakable tile becomes
        /// walkable, flat and unbreakable, so a second call on the same cell does nothing.
        /// </summary>
        public void DestroyTile(int x, int z, int serverUpdateFrequency)
        {
            if (x < 0 || x >= map.Width || z < 0 || z >= map.Height) return;

            Tile tile = map.Tiles[x, z];

            if (tile.Breakable)
            {
                map.Tiles[x, z].Walkable = true;
                map.Tiles[x, z].Cover = false;
                map.Tiles[x, z].Breakable = false;
                map.Tiles[x, z].Height = 0;

                // Only tiles with Regeneration above zero are queued. The delay argument scales
                // the world's tileRegeneration by serverUpdateFrequency, for example 10 * 3 = 30.
                if (tile.Regeneration > 0)
                    regeneratingTiles.Add(new RegeneratingTile(tile, x, z, serverUpdateFrequency * tileRegeneration));

                if (TileUpdated != null)
                    TileUpdated(this, x, z, map.Tiles[x, z]);
            }
        }

        /// <summary>
        /// Writes without a bounds check, so x and z must lie inside the grid.
        /// </summary>
        public void SetTile(int x, int z, Tile tile)
        {
            map.Tiles[x, z] = tile;

            if (TileUpdated != null)
                TileUpdated(this, x, z, tile);
        }

        public Tile GetTile(int x, int z)
        {
            if (x < 0 || x >= map.Width || z < 0 || z >= map.Height)
                return borderTile;

            return map.Tiles[x, z];
        }

        public int Width
        {
            get { return map != null ? map.Width : 0; }
        }

        public int Height
        {
            get { return map != null ? map.Height : 0; }
        }

        /// <summary>
        /// Falls back to a random walkable tile when the team has no key or an empty list.
        /// Otherwise it picks one area uniformly and then a point inside that area's shape.
        /// </summary>
        public Point GetSpawnPointForTeam(int teamIndex)
        {
            if (!spawnAreas.ContainsKey(teamIndex))
                return GetRandomWalkableTile();

            List<SpawnArea> candidateAreas = spawnAreas[teamIndex];
            if (candidateAreas.Count == 0) return GetRandomWalkableTile();

            SpawnArea selectedArea = candidateAreas[RandomUtils.GetRandom(0, candidateAreas.Count)];
            return GetRandomPointInShape(selectedArea);
        }

        /// <summary>
        /// Samples up to 20 random cells. If none of them is walkable, the Point is returned as
        /// constructed, with X and Z never set by this method.
        /// </summary>
        public Point GetRandomWalkableTile()
        {
            Point location = new Point();
            int attempts = 20;
            bool found = false;

            while (attempts > 0 && !found)
            {
                attempts--;
                int x = RandomUtils.GetRandom(0, map.Width);
                int z = RandomUtils.GetRandom(0, map.Height);
                if (map.Tiles[x, z].Walkable)
                {
                    found = true;
                    location.X = x;
                    location.Z = z;
                }
            }
            return location;
        }

        /// <summary>
        /// Returns a new Point() when the map has no drop targets.
        /// </summary>
        public Point GetSupplyDropPoint()
        {
            if (map.DropTargets.Length == 0) return new Point();

            Shape selectedArea = map.DropTargets[RandomUtils.GetRandom(0, map.DropTargets.Length)];
            return GetRandomPointInShape(selectedArea);
        }

        /// <summary>
        /// Shape type 1 is built from Position and Size, and type 2 from Position, Size.X and
        /// Size.Y. Any other type yields new Point().
        /// </summary>
        Point GetRandomPointInShape(Shape shape)
        {
            switch (shape.Type)
            {
                case 1: // Box
                    Box box = new Box(shape.Position, shape.Size);
                    return box.GetRandomInnerPoint();

                case 2: // Cylinder
                    Cylinder cylinder = new Cylinder(shape.Position, shape.Size.X, shape.Size.Y);
                    return cylinder.GetRandomInnerPoint();

                default:
                    return new Point();
            }
        }

        /// <summary>
        /// Writes the saved tile back through SetTile, so TileUpdated fires, then drops the entry
        /// from the queue.
        /// </summary>
        public void RegenerateTile(RegeneratingTile tile)
        {
            SetTile(tile.X, tile.Z, tile.Tile);
            regeneratingTiles.Remove(tile);
        }

        /// <summary>
        /// Scans from the end toward the start, so when several queued entries share the cell, the
        /// one with the lowest index (the earliest queued) is restored. Nothing happens if no entry
        /// matches.
        /// </summary>
        public void RegenerateTile(int x, int z)
        {
            RegeneratingTile tile = null;

            for (int i = regeneratingTiles.Count - 1; i >= 0; i--)
            {
                RegeneratingTile rt = regeneratingTiles[i];
                if (rt.X == x && rt.Z == z)
                    tile = rt;
            }

            if (tile != null)
                RegenerateTile(tile);
        }

        /// <summary>
        /// Counts every queued tile down by one per call and returns those at zero or below, latest
        /// queued first. It does not remove them, so each due tile keeps being returned until it is
        /// passed to RegenerateTile.
        /// </summary>
        public RegeneratingTile[] Update()
        {
            // Regenerate tiles
            List<RegeneratingTile> regenerated = new List<RegeneratingTile>();
            for (int i = regeneratingTiles.Count - 1; i >= 0; i--)
            {
                RegeneratingTile tile = regeneratingTiles[i];
                tile.Counter--;
                if (tile.Counter <= 0)
                {
                    regenerated.Add(tile);
                }
            }
            return regenerated.ToArray();
        }

        public Point GetNearestWalkable(Point p, bool waterAllowed, bool buildingCornersAllowed, int minx, int maxx, int minz, int maxz)
        {
            // Floor(v + 0.5) rounds halves up, so 2.5 gives 3 and -2.5 gives -2. The result is
            // then clamped into the min/max box.
            int x = (int)System.Math.Floor(p.X + 0.5f);
            int z = (int)System.Math.Floor(p.Z + 0.5f);
            x = x < minx ? minx : (x > maxx ? maxx : x);
            z = z < minz ? minz : (z > maxz ? maxz : z);
            // Tries offsets nearest first and skips cells outside the box or outside the grid;
            // this needs InitializeSearch to have run.
            for (int i = 0; i < walkableSearchX.Length; i++)
            {
                int wx = x + walkableSearchX[i];
                int wz = z + walkableSearchZ[i];
                if (wx >= minx && wx <= maxx && wz >= minz && wz <= maxz)
                {
                    if (IsLegalPosition(wx, wz) && IsTileWalkable(wx, wz, waterAllowed, buildingCornersAllowed))
                    {
                        return new Point(wx, p.Y, wz);
                    }
                }
            }
            // No candidate passed, so the clamped, rounded cell is returned even though it may not
            // be walkable.
            return new Point(x, p.Y, z);
        }

        /// <summary>
        /// Has no bounds check, so callers must test IsLegalPosition first, as GetNearestWalkable
        /// does.
        /// </summary>
        public bool IsTileWalkable(int x, int z, bool waterAllowed, bool buildingCornersAllowed)
        {
            Tile t = map.Tiles[x, z];
            // A building cell whose low four bits of Extra are nonzero counts as a corner, for
            // example Extra 0x13 & 15 = 3. Corners obey only buildingCornersAllowed, other
            // building cells always pass, and zero-height cells pass when waterAllowed is true.
            bool isCorner = (t.BuildingId != 0 && (t.Extra & 15) != 0);
            if (isCorner)
                return buildingCornersAllowed;
            else
                return t.Walkable || (t.Height == 0 && waterAllowed) || t.BuildingId != 0;
        }

        /// <summary>
        /// Scans with x outer and z inner, so results come column by column, each with Y set to 0.
        /// </summary>
        public Point[] GetTilesOfType(byte type)
        {
            List<Point> pl = new List<Point>();
            for (int x = 0; x < Width; x++)
            {
                for (int z = 0; z < Height; z++)
                {
                    if (map.Tiles[x, z].Type == type)
                    {
                        pl.Add(new Point(x, 0, z));
                    }
                }
            }
            return pl.ToArray();
        }
    }
}
