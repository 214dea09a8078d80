namespace Pellabex.Parzival.Pooling
{
    /// <summary>
    /// An item that a PoolManager (or OutpostGameObjectPoolManager) keeps and hands out again.
    /// Reset clears its state for reuse (when, depends on the pool's PoolableResetType);
    /// Dispose frees it for good when the pool is full or disposed.
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// Under ResetOnPool, only items created by the pool's constructor get reset.
        /// </summary>
        void Reset();

        void Dispose();
    }
}
