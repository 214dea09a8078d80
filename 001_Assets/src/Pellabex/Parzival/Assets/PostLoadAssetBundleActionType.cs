namespace Pellabex.Parzival.Assets
{
    /// <summary>
    /// What AssetManager does with an asset bundle once it is downloaded. Default hands the bundle to the caller
    /// without keeping it; Cache keeps it by name (for LoadFromBundleAndPath); CacheAndLoadAll and
    /// CacheAndLoadAllAsync also load all its assets, at once or asynchronously, and cache each object by name.
    /// </summary>
    public enum PostLoadAssetBundleActionType
    {
        Default,
        Cache,
        CacheAndLoadAll,
        /// <summary>
        /// The loading coroutine waits for LoadAllAssetsAsync, so callbacks fire only after every
        /// asset is cached.
        /// </summary>
        CacheAndLoadAllAsync
    }
}
