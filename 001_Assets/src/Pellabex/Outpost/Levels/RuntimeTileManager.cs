/*
 * Gathers every PhysicalObject under this object, including inactive ones, and turns each one's
 * world position into a tile by rounding. Building objects stamp their pattern into the Map with a
 * building number in the tile's Subtype. Every other object writes its TileData to one tile.
 * InitialisationLoop fills buildingIds, and BuildPhysicalObjectPrefabLists only reads that table,
 * so it must run after the first loop has finished; before that it builds nothing.
 * GetBuildingObjects then serves the grouped lists.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// The tile grid of a level scene. Once the scene is loaded, GameView.GatherBits runs InitialisationLoop, which
    /// builds the level's tile logic (a Map) from the physical objects placed in the scene and hands the grass chunks to
    /// the GrassManager, then BuildPhysicalObjectPrefabLists, which lists the building objects by building number so
    /// WorldView can open the roof of the building the viewer stands in. Both spread their work over frames.
    /// </summary>
    public class RuntimeTileManager : MonoBehaviour
    {
        /// <summary>
        /// Building numbers start at 1 and must stay below this, so they run from 1 to 255 and fit
        /// the byte they are stamped as.
        /// </summary>
        private const int MaxBuildings = 256;

        /// <summary>
        /// Size of the Map in tiles; SetTile drops anything an object would write outside it.
        /// </summary>
        [SerializeField]
        private int width = 256;

        [SerializeField]
        private int height = 256;

        [SerializeField]
        private GrassManager grassManager;

        /// <summary>
        /// Must be at least 1, because both loops take the count modulo this value and a 0 would
        /// throw.
        /// </summary>
        [SerializeField]
        private int objectsPerFrame = 100;

        private readonly List<PhysicalObject> physicalObjects = new List<PhysicalObject>();
        /// <summary>
        /// Filled by InitialisationLoop and read by BuildPhysicalObjectPrefabLists; only stamped
        /// buildings get an entry.
        /// </summary>
        private readonly Dictionary<PhysicalObject, int> buildingIds = new Dictionary<PhysicalObject, int>();
        private readonly Dictionary<int, List<BuildingTileObject>> buildingObjects = new Dictionary<int, List<BuildingTileObject>>();

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// The level's tile logic (null until InitialisationLoop has run).
        /// </summary>
        public Map Logic { get; private set; }

        public GrassManager GrassManager => grassManager;

        public bool Initialised { get; private set; }

        public bool PrefabListsBuilt { get; private set; }

        public IList<PhysicalObject> PhysicalObjects => physicalObjects;

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public IEnumerator InitialisationLoop()
        {
            Initialised = false;

            // A fresh empty map on every run, so running it again does not keep tiles from an
            // earlier run.
            Logic = CreateEmptyMap();

            physicalObjects.Clear();
            buildingIds.Clear();
            physicalObjects.AddRange(GetComponentsInChildren<PhysicalObject>(true));

            // Each stamped building takes the next number, so each number belongs to exactly one
            // object.
            int nextBuildingId = 1;
            int processed = 0;

            for (int i = 0; i < physicalObjects.Count; i++)
            {
                PhysicalObject physicalObject = physicalObjects[i];
                if (physicalObject == null)
                {
                    continue;
                }

                // Adding 0.5 before flooring rounds to the nearest tile: x 3.4 gives floor(3.9) =
                // 3 and 3.5 gives 4; x -0.6 gives -1, which SetTile then drops.
                int tileX = Mathf.FloorToInt(physicalObject.transform.position.x + 0.5f);
                int tileZ = Mathf.FloorToInt(physicalObject.transform.position.z + 0.5f);
                physicalObject.X = tileX;
                // The world Z becomes the object's Y tile coordinate.
                physicalObject.Y = tileZ;

                BuildingTileObject buildingTileObject = physicalObject as BuildingTileObject;
                // Once 255 numbers are used, further buildings fall through to the else branch.
                // They then write only their own TileData at their origin tile.
                if (buildingTileObject != null && nextBuildingId < MaxBuildings)
                {
                    buildingIds[physicalObject] = nextBuildingId;
                    StampBuilding(buildingTileObject, tileX, tileZ, (byte)nextBuildingId);
                    nextBuildingId++;
                }
                else
                {
                    // Objects later in the child order overwrite earlier ones on the same tile.
                    SetTile(tileX, tileZ, physicalObject.TileData);
                }

                // Skipped null entries are not counted. With 100 per frame, the loop yields after
                // the 100th, 200th and later objects.
                if (++processed % objectsPerFrame == 0)
                {
                    yield return null;
                }
            }

            if (grassManager == null)
            {
                grassManager = GetComponentInChildren<GrassManager>(true);
            }

            if (grassManager != null)
            {
                foreach (GrassCreator grassCreator in GetComponentsInChildren<GrassCreator>(true))
                {
                    grassManager.AddCreator(grassCreator.ChunkIndex, grassCreator);
                }
            }

            // Only set after the grass chunks are handed over, so a caller polling this sees the
            // whole result.
            Initialised = true;

            Debug.Log($"[RuntimeTileManager.InitialisationLoop] {Logic.Width}x{Logic.Height} tiles, {physicalObjects.Count} physical objects, {nextBuildingId - 1} buildings");
        }

        public IEnumerator BuildPhysicalObjectPrefabLists()
        {
            PrefabListsBuilt = false;
            buildingObjects.Clear();

            int processed = 0;
            foreach (KeyValuePair<PhysicalObject, int> pair in buildingIds)
            {
                BuildingTileObject buildingTileObject = pair.Key as BuildingTileObject;
                if (buildingTileObject == null)
                {
                    continue;
                }

                // Groups objects by building number; since each number is unique, each list holds
                // one object.
                if (!buildingObjects.TryGetValue(pair.Value, out List<BuildingTileObject> objects))
                {
                    objects = new List<BuildingTileObject>();
                    buildingObjects.Add(pair.Value, objects);
                }

                objects.Add(buildingTileObject);

                if (++processed % objectsPerFrame == 0)
                {
                    yield return null;
                }
            }

            PrefabListsBuilt = true;
        }

        /// <summary>
        /// The objects of a building (its roofs), empty for an unknown building.
        /// </summary>
        public List<BuildingTileObject> GetBuildingObjects(int buildingId)
        {
            if (buildingObjects.TryGetValue(buildingId, out List<BuildingTileObject> objects))
            {
                return objects;
            }

            // An unknown number gets a new list on each call, so adding to it changes nothing
            // stored.
            return new List<BuildingTileObject>();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private Map CreateEmptyMap()
        {
            // The border tile is not walkable and has the highest byte height. The map starts with
            // no spawn areas and no drop targets.
            var map = new Map
            {
                Width = width,
                Height = height,
                Tiles = new Tile[width, height],
                SpawnAreas = new SpawnArea[0],
                DropTargets = new Shape[0],
                BorderTile = new Tile { Walkable = false, Height = 255 }
            };

            // Every tile is marked walkable before any object writes to the grid.
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < height; z++)
                {
                    map.Tiles[x, z].Walkable = true;
                }
            }

            return map;
        }

        private void StampBuilding(BuildingTileObject buildingTileObject, int tileX, int tileZ, byte buildingId)
        {
            // The pattern is read row by row. With a width of 3, the tile at dx 1, dz 1 takes
            // pattern entry 1*3+1 = 4. Entries past the pattern's length are skipped, leaving
            // those tiles as they were.
            int patternWidth = Mathf.Max(buildingTileObject.PatternWidth, 1);
            int patternDepth = Mathf.Max(buildingTileObject.PatternDepth, 1);
            int patternLength = buildingTileObject.Pattern == null ? 0 : buildingTileObject.Pattern.Length;

            for (int dz = 0; dz < patternDepth; dz++)
            {
                for (int dx = 0; dx < patternWidth; dx++)
                {
                    int index = dz * patternWidth + dx;
                    if (index >= patternLength)
                    {
                        continue;
                    }

                    Tile tile = buildingTileObject.SerializeFor(index, (byte)TileType.Building);
                    // The tile carries the building number in its Subtype, in place of whatever
                    // SerializeFor put there.
                    tile.Subtype = buildingId;
                    SetTile(tileX + dx, tileZ + dz, tile);
                }
            }
        }

        private void SetTile(int x, int z, Tile tile)
        {
            // Logic must already exist; InitialisationLoop creates it before its first call.
            if (x < 0 || z < 0 || x >= Logic.Width || z >= Logic.Height)
            {
                return;
            }

            Logic.Tiles[x, z] = tile;
        }
    }
}
