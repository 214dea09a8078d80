/*
 * Static registry of PoolManager instances keyed by pool id, with shortcuts that forward to the
 * matching manager. Get, Pool and Return do nothing useful for an id that has not been created:
 * they return null or ignore the call. DisposePool disposes a pool and frees its id for a new
 * CreatePoolManager call.
 */
namespace Pellabex.Parzival.Pooling
{
    using global::System;
    using UnityEngine;
    using global::System.Collections.Generic;

    public static class PoolingManager
    {
        private static readonly Dictionary<string, PoolManager> PoolManagers = new Dictionary<string, PoolManager>();

        public static PoolManager CreatePoolManager(string poolId, IPoolableFactory factory, PoolableResetType resetType, uint initialSize, uint maxSize)
        {
            // A second create with the same id returns the existing manager with a warning. The
            // new factory, reset type and sizes are not applied.
            if (PoolManagers.ContainsKey(poolId))
            {
                Debug.LogWarning(string.Format("[PoolingManager.AddPoolManager] pool manager {0} was already created", poolId));
                return PoolManagers[poolId];
            }

            var poolManager = new PoolManager(poolId, factory, resetType, initialSize, maxSize);
            PoolManagers.Add(poolId, poolManager);
            return poolManager;
        }

        public static PoolManager CreatePoolManager<T>(string poolId, IPoolableFactory factory, PoolableResetType resetType, uint initialSize, uint maxSize) where T : PoolManager
        {
            if (PoolManagers.ContainsKey(poolId))
            {
                Debug.LogWarning(string.Format("[PoolingManager.AddPoolManager] pool manager {0} was already created", poolId));
                return PoolManagers[poolId];
            }

            // T needs a public constructor taking (string, IPoolableFactory, PoolableResetType,
            // uint, uint); otherwise Activator throws MissingMethodException.
            var poolManager = Activator.CreateInstance(typeof(T), new object[] { poolId, factory, resetType, initialSize, maxSize }) as PoolManager;
            PoolManagers.Add(poolId, poolManager);
            return poolManager;
        }

        public static PoolManager GetPoolManager(string poolId)
        {
            return PoolManagers.ContainsKey(poolId) ? PoolManagers[poolId] : null;
        }

        public static IPoolable Pool(string poolId)
        {
            // Creates a fresh item through the pool's factory, without taking from or adding to
            // the stored list.
            return PoolManagers.ContainsKey(poolId) ? PoolManagers[poolId].Pool() : null;
        }

        public static IPoolable Get(string poolId)
        {
            return PoolManagers.ContainsKey(poolId) ? PoolManagers[poolId].Get() : null;
        }

        public static void Return(string poolId, IPoolable item)
        {
            // For an unknown id the item is neither stored nor disposed.
            if (PoolManagers.ContainsKey(poolId))
            {
                PoolManagers[poolId].Return(item);
            }
        }

        public static void DisposePool(string poolId)
        {
            var poolManager = GetPoolManager(poolId);
            if (poolManager != null)
            {
                poolManager.Dispose();
                // Removed after disposing, so the id can be created again.
                PoolManagers.Remove(poolId);
            }
        }
    }
}
