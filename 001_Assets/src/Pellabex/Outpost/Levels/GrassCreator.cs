using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// One chunk of the level's grass (the map's grass is cut into 256 chunk meshes). GrassManager writes per-vertex
    /// highlight colours (colors32) and destroyed/normal tints (uv2) into the lists here, flags the chunk, and asks it
    /// to apply the lists to its mesh a few times a second.
    /// </summary>
    public class GrassCreator : MonoBehaviour
    {
        /// <summary>
        /// Opaque black marks a vertex with no highlight.
        /// </summary>
        private static readonly Color32 DefaultColor = new Color32(0, 0, 0, 255);
        /// <summary>
        /// All ones is the normal, not destroyed, tint.
        /// </summary>
        private static readonly Vector4 DefaultUv2 = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        [SerializeField]
        private int chunkIndex;

        [SerializeField]
        private MeshFilter meshFilter;

        private Mesh mesh;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public int ChunkIndex => chunkIndex;

        /// <summary>
        /// Set by GrassManager and cleared by ApplyColors, even when there is nothing to apply.
        /// </summary>
        public bool RequiresColorUpdate { get; set; }

        public bool RequiresUvUpdate { get; set; }

        public List<Color32> Colors32List { get; private set; }

        public List<Vector4> Uv2List { get; private set; }

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Starts the colour list from the mesh's colours (not highlighted where the mesh has none).
        /// </summary>
        public void CreateColorList()
        {
            Mesh chunkMesh = GetMesh();
            int vertexCount = chunkMesh == null ? 0 : chunkMesh.vertices.Length;
            // A mesh without colours gives an empty array, so every vertex starts at DefaultColor.
            // A missing mesh gives an empty list.
            Color32[] colors = chunkMesh == null ? new Color32[0] : chunkMesh.colors32;

            Colors32List = new List<Color32>(vertexCount);
            for (int i = 0; i < vertexCount; ++i)
            {
                Colors32List.Add(i < colors.Length ? colors[i] : DefaultColor);
            }
        }

        /// <summary>
        /// Starts the uv2 list with every vertex at its normal (not destroyed) tint.
        /// </summary>
        public void CreateUv2List()
        {
            Mesh chunkMesh = GetMesh();
            int vertexCount = chunkMesh == null ? 0 : chunkMesh.vertices.Length;

            Uv2List = new List<Vector4>(vertexCount);
            for (int i = 0; i < vertexCount; ++i)
            {
                Uv2List.Add(DefaultUv2);
            }
        }

        public void ApplyColors()
        {
            // Cleared first, so a chunk without a mesh or a list is not retried on every update.
            RequiresColorUpdate = false;

            Mesh chunkMesh = GetMesh();
            if (chunkMesh == null || Colors32List == null)
            {
                return;
            }

            // The list must hold one colour per vertex, as CreateColorList builds it, or the mesh
            // rejects the colours.
            chunkMesh.colors32 = Colors32List.ToArray();
        }

        public void ApplyUvs()
        {
            RequiresUvUpdate = false;

            Mesh chunkMesh = GetMesh();
            if (chunkMesh == null || Uv2List == null)
            {
                return;
            }

            // Channel 1 is the mesh's second uv set, and it keeps all four components.
            chunkMesh.SetUVs(1, Uv2List);
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private Mesh GetMesh()
        {
            if (mesh != null)
            {
                return mesh;
            }

            if (meshFilter == null)
            {
                // Falls back to a MeshFilter on the same object when none was assigned.
                meshFilter = GetComponent<MeshFilter>();
            }

            if (meshFilter == null)
            {
                return null;
            }

            // An instance of its own, marked dynamic: its colours and uvs change while playing
            mesh = meshFilter.mesh;
            if (mesh != null)
            {
                mesh.MarkDynamic();
            }

            return mesh;
        }
    }
}
