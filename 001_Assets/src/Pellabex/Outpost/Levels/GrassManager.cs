/*
 * Drives per-vertex grass tinting and a per-vertex second UV channel across up to 256 chunk
 * objects registered by index. Callers add visible tiles with AddVisibilityTile and then call
 * UpdateVisibility. UpdateVisibility compares them with the previous set and queues per-vertex
 * color writes in four tranches, chosen by vertex index. The UpdateAll coroutine, started in
 * OnEnable, drains one tranche of each queue every 0.05 seconds, then applies pending color or UV
 * changes on every registered chunk. DestroyTile and RegenerateTile write UV2 values at once, and
 * Shake spawns pooled particles at a tile.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Pooling;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// One queued vertex color write: Index is the vertex position in the chunk's color list, and
    /// VertexRange is carried so the drain loop can find the chunk through its ChunkIndex.
    /// </summary>
    public struct ColorEntry
    {
        public readonly Color32 Color;
        public readonly int Index;
        public readonly VertexRange VertexRange;

        public ColorEntry(VertexRange vertexRange, Color32 color, int index)
        {
            VertexRange = vertexRange;
            Color = color;
            Index = index;
        }
    }

/// <summary>
/// Structure that holds tile coordinates.
/// </summary>
    public struct TileCoord
    {
        public readonly int X;
        public readonly int Z;

        public TileCoord(int x, int z)
        {
            X = x;
            Z = z;
        }
    }

/// <summary>
/// Manages all the logic regarding grass.
/// </summary>
    public class GrassManager : MonoBehaviour
    {
        /// <summary>
        /// Per-tile vertex spans indexed as X * 256 + Z, serialized but hidden from the Inspector
        /// and supplied through SetVertexRanges; a Length of 0 marks a tile without grass, which
        /// every tile method skips.
        /// </summary>
        [HideInInspector] [SerializeField] private VertexRange[] vertexRanges;
        [SerializeField] private GameObject shakeParticlesPrefab;

        /// <summary>
        /// Slots are filled by AddCreator; slots never filled stay null and are skipped wherever
        /// chunks are read.
        /// </summary>
        private GrassCreator[] chunks; //256
        /// <summary>
        /// Advanced once per coroutine tick to rotate through the tranches.
        /// </summary>
        private int counter;
        private PoolManager pool;
        /// <summary>
        /// Vertex k is queued in tranche k % 4, so one tile's update is spread over four ticks,
        /// about 0.2 seconds at the 0.05 second interval.
        /// </summary>
        private const int TrancheCount = 4;

        private readonly WaitForSeconds visibilityCheckInterval = new WaitForSeconds(0.05f);
        private readonly List<TileCoord> newTiles = new List<TileCoord>();
        private readonly List<TileCoord> oldTiles = new List<TileCoord>();
        /// <summary>
        /// Pending highlight writes, one list per tranche; outTranches holds the matching
        /// un-highlight writes.
        /// </summary>
        private readonly List<List<ColorEntry>> inTranches = new List<List<ColorEntry>>();
        private readonly List<List<ColorEntry>> outTranches = new List<List<ColorEntry>>();
        
        private readonly Vector4 destroyedColor = new Vector4(0.5f, 0.4f, 0.4f, 0.0f);
        private readonly Vector4 normalColor = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        /// <summary>
        /// UpdateVisibility writes highlightedColor for tiles entering the visible set and
        /// nonHighlightedColor for tiles leaving it.
        /// </summary>
        private readonly Color32 nonHighlightedColor = new Color32(0, 0, 0, 255);
        private readonly Color32 highlightedColor = new Color32(50, 55, 60, 0);

        private void Awake()
        {
            chunks = new GrassCreator[256];
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        private void OnEnable()
        {
            // The tranche lists must exist before UpdateAll indexes them, so they are built before
            // the coroutine starts.
            for (int i = 0; i < TrancheCount; ++i)
            {
                inTranches.Add(new List<ColorEntry>());
                outTranches.Add(new List<ColorEntry>());
            }

            CreatePool();
            
            StartCoroutine(UpdateAll());
        }

        // The shake particles' pool, once the prefab is set (in the prefab, or later by SetShakeParticlesPrefab)
        private void CreatePool()
        {
            // Created at most once; while the prefab is still missing, Shake calls this again, so
            // a prefab set later through SetShakeParticlesPrefab is picked up.
            if (pool == null && shakeParticlesPrefab != null)
            {
                var sceneryFactory = new SceneryFactory(shakeParticlesPrefab);
                pool = new PoolManager(string.Empty, sceneryFactory, PoolableResetType.ResetOnGet, 30u, 99u);
            }
        }

        private IEnumerator UpdateAll()
        {
            for (;;)
            {
                ++counter;

                // With counter 5 the tranche is 1, so queued vertices 1, 5, 9 and so on are
                // written this tick.
                int trancheIndex = counter % TrancheCount;
                List<ColorEntry> inTranche = inTranches[trancheIndex];
                if (inTranche.Count > 0)
                {
                    for (int i = 0; i < inTranche.Count; ++i)
                    {
                        ColorEntry colorEntry = inTranche[i];
                        GrassCreator chunk = chunks[colorEntry.VertexRange.ChunkIndex];
                        if (chunk == null) continue;

                        chunk.RequiresColorUpdate = true;
                        // A chunk's color list is created the first time it receives a write.
                        if (chunk.Colors32List == null)
                        {
                            chunk.CreateColorList();
                        }

                        chunk.Colors32List[colorEntry.Index] = colorEntry.Color;
                    }

                    inTranche.Clear();
                }

                // The out tranche with the same index is written after the in tranche, so within
                // one tick an un-highlight entry overwrites a highlight entry for the same vertex.
                List<ColorEntry> outTranche = outTranches[trancheIndex];
                if (outTranche.Count > 0)
                {
                    for (int i = 0; i < outTranche.Count; ++i)
                    {
                        ColorEntry colorEntry = outTranche[i];
                        GrassCreator chunk = chunks[colorEntry.VertexRange.ChunkIndex];
                        if (chunk == null) continue;

                        chunk.RequiresColorUpdate = true;
                        if (chunk.Colors32List == null)
                        {
                            chunk.CreateColorList();
                        }

                        chunk.Colors32List[colorEntry.Index] = colorEntry.Color;
                    }

                    outTranche.Clear();
                }

                // Applies this tick's color writes as well as UV2 changes from ChangeUv2Tile,
                // which only set RequiresUvUpdate and bypass the tranches.
                for (int i = 0; i < chunks.Length; ++i)
                {
                    GrassCreator chunk = chunks[i];
                    if (chunk != null)
                    {
                        if (chunk.RequiresColorUpdate)
                        {
                            chunk.ApplyColors();
                        }

                        if (chunk.RequiresUvUpdate)
                        {
                            chunk.ApplyUvs();
                        }
                    }
                }

                yield return visibilityCheckInterval;
            }
        }

        public void SetShakeParticlesPrefab(GameObject particles)
        {
            this.shakeParticlesPrefab = particles;
        }

        public void SetVertexRanges(VertexRange[] ranges)
        {
            vertexRanges = ranges;
        }

        public void AddCreator(int chunkIndex, GrassCreator chunk)
        {
            chunks[chunkIndex] = chunk;
        }

        /// <summary>
        /// Tiles without grass are never recorded, so they take no part in the comparison; tiles
        /// collect here until the next UpdateVisibility call consumes them.
        /// </summary>
        public void AddVisibilityTile(TileCoord tileCoord)
        {
            var range = vertexRanges[tileCoord.X * 256 + tileCoord.Z];
            if (range.Length == 0)
            {
                return;
            }

            newTiles.Add(tileCoord);
        }

        /// <summary>
        /// Expects newTiles to have been filled by AddVisibilityTile since the last call. If the
        /// new list equals the old one element by element in the same order, nothing is queued.
        /// Otherwise tiles that dropped out are queued for un-highlighting, and every new tile,
        /// including those already highlighted, is queued for highlighting.
        /// </summary>
        public void UpdateVisibility()
        {
            if (oldTiles.Count == newTiles.Count)
            {
                bool match = true;
                for (int i = 0; i < oldTiles.Count; ++i)
                {
                    TileCoord newTile = newTiles[i];
                    TileCoord oldTile = oldTiles[i];
                    if (newTile.X == oldTile.X && newTile.Z == oldTile.Z) continue;

                    match = false;
                    break;
                }

                if (match)
                {
                    newTiles.Clear();
                    return;
                }
            }

            for (int i = 0; i < oldTiles.Count; ++i)
            {
                TileCoord oldTile = oldTiles[i];

                bool foundInNew = false;
                for (int j = 0; j < newTiles.Count; ++j)
                {
                    TileCoord newTile = newTiles[j];

                    if (newTile.X != oldTile.X || newTile.Z != oldTile.Z) continue;

                    foundInNew = true;
                    break;
                }

                if (foundInNew) continue;

                int tileIndex = ToTileIndex(oldTile);
                VertexRange vertexRange = vertexRanges[tileIndex];
                if (vertexRange.Length == 0) continue;

                // For Start 100 and Length 3, vertices 100, 101 and 102 go to tranches 0, 1 and 2.
                int end = vertexRange.Start + vertexRange.Length;
                for (int k = vertexRange.Start; k < end; ++k)
                {
                    outTranches[k % TrancheCount].Add(new ColorEntry(vertexRange, nonHighlightedColor, k));
                }
            }

            for (int i = 0; i < newTiles.Count; ++i)
            {
                TileCoord newTile = newTiles[i];

                int tileIndex = ToTileIndex(newTile);
                VertexRange vertexRange = vertexRanges[tileIndex];
                if (vertexRange.Length == 0) continue;

                int end = vertexRange.Start + vertexRange.Length;
                for (int k = vertexRange.Start; k < end; ++k)
                {
                    inTranches[k % TrancheCount].Add(new ColorEntry(vertexRange, highlightedColor, k));
                }
            }

            // The new set becomes the baseline for the next comparison, and the collection list is
            // emptied for the next round.
            oldTiles.Clear();
            oldTiles.AddRange(newTiles);
            newTiles.Clear();
        }

        public void DestroyTile(TileCoord tileCoord)
        {
            ChangeUv2Tile(tileCoord, destroyedColor);
        }

        public void RegenerateTile(TileCoord tileCoord)
        {
            ChangeUv2Tile(tileCoord, normalColor);
        }



        /// <summary>
        /// Writes the value into UV2 for every vertex of the tile immediately, unlike the tranched
        /// colors; the mesh update waits for the next UpdateAll tick through RequiresUvUpdate.
        /// </summary>
        private void ChangeUv2Tile(TileCoord tileCoord, Vector4 color)
        {
            int tileIndex = ToTileIndex(tileCoord);
            VertexRange vertexRange = vertexRanges[tileIndex];
            if (vertexRange.Length == 0) return;

            int end = vertexRange.Start + vertexRange.Length;
            for (int i = vertexRange.Start; i < end; ++i)
            {
                GrassCreator chunk = chunks[vertexRange.ChunkIndex];
                if (chunk == null) continue;

                if (chunk.Uv2List == null)
                {
                    chunk.CreateUv2List();
                }

                chunk.Uv2List[i] = color;
                chunk.RequiresUvUpdate = true;
            }
        }

        public void Shake(TileCoord tileCoord)
        {
            int tileIndex = ToTileIndex(tileCoord);
            VertexRange vertexRange = vertexRanges[tileIndex];
            if (vertexRange.Length == 0) return;

            // randomize shaking a bit
            if (Random.value <= 0.6f) return;

            // Only when Random.value exceeds 0.6, roughly 40% of calls on grass tiles, does
            // execution reach here.
            CreatePool();
            if (pool == null) return;
            
            // If the pool yields nothing or an object that is not a ParticleView, the call ends
            // without spawning.
            var particles = pool.Get() as ParticleView;
            if (particles == null) return;

            // Tile coordinates are used directly as world X and Z at height 0.
            particles.transform.position = new Vector3(tileCoord.X, 0, tileCoord.Z);
            particles.gameObject.SetActive(true);
            particles.Init(pool, true);
        }

        /// <summary>
        /// For X 3 and Z 5 the index is 3 * 256 + 5 = 773; Z must stay below 256 for indices of
        /// different tiles not to collide.
        /// </summary>
        private static int ToTileIndex(TileCoord tileCoord)
        {
            return tileCoord.X * 256 + tileCoord.Z;
        }
    }
}
