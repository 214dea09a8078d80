namespace Pellabex.Outpost.Utils
{
    /// <summary>
    /// Provides a centralised mechanism for path generation for Vfx assets
    /// </summary>
    public static class VfxPathUtils
    {
        // Vfx prefab root folder
        public const string VfxPrefabRootFolder = "Assets/Outpost/Vfx/Prefabs";

        // Vfx root folder
        public const string VfxRootFolder = "Assets/Outpost/Vfx";
        /// <summary>
        /// The bundle name is not used by either path helper here, and both helpers build paths
        /// under VfxPrefabRootFolder, not VfxRootFolder. For example, "fire" gives
        /// "Assets/Outpost/Vfx/Prefabs/fire/fire.prefab".
        /// </summary>
        public const string VfxBundleName = "vfx";

        /// <summary>
        /// Generate Vfx folder
        /// </summary>
        /// <param name="vfxId">The specific Vfx id to generate the folder path of</param>
        /// <returns>The generated relative path for the specific Vfx folder</returns>
        public static string VfxFolder(string vfxId) => $"{VfxPrefabRootFolder}/{vfxId}";

        /// <summary>
        /// Generate Vfx Prefab path
        /// </summary>
        /// <param name="vfxId">The specific Vfx id to generate the prefab path for</param>
        /// <returns>The generated relative path for the specific Vfx prefab</returns>
        public static string VfxPrefabPath(string vfxId) => $"{VfxPrefabRootFolder}/{vfxId}/{vfxId}.prefab";
    }
}
