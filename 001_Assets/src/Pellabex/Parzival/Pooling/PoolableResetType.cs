namespace Pellabex.Parzival.Pooling
{
    /// <summary>
    /// When a pool calls IPoolable.Reset on its items.
    /// </summary>
    public enum PoolableResetType
    {
        /// <summary>
        /// Only items created by the constructor are reset. Items returned later are not.
        /// </summary>
        ResetOnPool,
        ResetOnGet,
        ResetOnReturn
    }
}
