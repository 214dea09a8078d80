using Pellabex.Parzival.Assets;
using UnityEngine;

namespace Pellabex.Outpost.Utils
{
    /// <summary>
    /// Provides a centralised mechanism for path generation for Weapon assets
    /// </summary>
    public static class WeaponsPathUtils
    {
        // Weapons root folder
        public const string WeaponsRootFolder = "Assets/Outpost/Weapons";
        
        /// <summary>
        /// Generate Weapon folder
        /// </summary>
        /// <param name="weaponId">The specific Weapon id to generate the folder path of</param>
        /// <returns>The generated relative path for the specific Weapon folder</returns>
        public static string WeaponFolder(string weaponId) => $"{WeaponsRootFolder}/{weaponId}";

        /// <summary>
        /// Generate Weapon FBX path
        /// </summary>
        /// <param name="weaponId">The specific Weapon id to generate the FBX path for</param>
        /// <returns>The generated relative path for the specific Weapon FBX</returns>
        public static string WeaponFBXPath(string weaponId) => $"{WeaponsRootFolder}/{weaponId}/{weaponId}.fbx";

        /// <summary>
        /// Generate Weapon Prefab path
        /// </summary>
        /// <param name="weaponId">The specific Weapon id to generate the prefab path for</param>
        /// <returns>The generated relative path for the specific Weapon prefab</returns>
        public static string WeaponPrefabPath(string weaponId) => $"{WeaponsRootFolder}/{weaponId}/{weaponId}.prefab";

        /// <summary>
        /// Loads weapon render sprite
        /// </summary>
        /// <param name="weaponId">The specific Weapon id to generate the render sprite path for</param>
        /// <returns>Instance of Sprite</returns>
        public static Sprite WeaponRenderSprite(string weaponId) => AssetManager.LoadFromBundleAndPath<Sprite>($"weapons", $"{WeaponsRootFolder}/{weaponId}/Renders/render.png");
    }
}
