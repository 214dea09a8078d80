namespace Pellabex.Parzival.Pooling
{
    /// <summary>
    /// Makes the items of a PoolManager when the pool is filled or runs empty.
    /// </summary>
    public interface IPoolableFactory
    {
        /// <summary>
        /// Called for each initial item, and by Get whenever the pool is empty.
        /// </summary>
        IPoolable Create();
    }
}
