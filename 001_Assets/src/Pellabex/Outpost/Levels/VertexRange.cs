using System;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// The grass vertices that stand on one tile: Length vertices from Start in the mesh of the grass chunk
    /// ChunkIndex. A tile without grass has a Length of 0.
    /// </summary>
    [Serializable]
    public struct VertexRange
    {
        /// <summary>
        /// ChunkIndex selects one of GrassManager's 256 chunks; Start and Length index that chunk's
        /// colour and UV2 lists.
        /// </summary>
        public int ChunkIndex;
        public int Start;
        public int Length;

        public VertexRange(int chunkIndex, int start, int length)
        {
            ChunkIndex = chunkIndex;
            Start = start;
            Length = length;
        }
    }
}
