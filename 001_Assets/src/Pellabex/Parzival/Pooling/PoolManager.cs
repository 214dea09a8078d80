/*
 * Keeps a list of reusable objects made by a factory. The constructor pre-fills it, Get hands out
 * the front item or a new one when empty, and Return stores items until MaxSize, disposing any
 * excess. ResetType picks whether Reset runs when an item is pooled, fetched or returned.
 */
namespace Pellabex.Parzival.Pooling
{
    using global::System.Collections.Generic;
    using UnityEngine;

    public class PoolManager
    {
        public PoolManager(string poolId, IPoolableFactory factory, PoolableResetType resetType, uint initialSize, uint maxSize)
        {
            PoolId = poolId;
            Factory = factory;
            ResetType = resetType;
            InitialSize = initialSize;
            MaxSize = maxSize;

            // items is set by its field initializer before this body runs. Pool is virtual, so a
            // subclass override runs before the subclass constructor body. InitialSize is not
            // capped by MaxSize.
            for (var i = 0; i < initialSize; i++)
            {
                var item = Pool();
                if (resetType == PoolableResetType.ResetOnPool)
                {
                    item.Reset();
                }
                items.Add(item);
            }
        }

        public string PoolId { get; }

        public IPoolableFactory Factory { get; }

        public PoolableResetType ResetType { get; }

        public uint InitialSize { get; }

        public uint MaxSize { get; }

        protected readonly List<IPoolable> items = new List<IPoolable>();

        public virtual IPoolable Pool()
        {
            return Factory.Create();
        }

        public virtual IPoolable Get()
        {
            IPoolable result;
            if (items.Count > 0)
            {
                // Takes from the front, and RemoveAt(0) shifts the rest. With ResetOnGet, only
                // stored items are reset, not newly created ones.
                result = items[0];

                if (ResetType == PoolableResetType.ResetOnGet)
                {
                    result.Reset();
                }
                
                items.RemoveAt(0);
            }
            else
            {
                result = Factory.Create();
            }

            return result;
        }

        public virtual void Return(IPoolable item)
        {
            // With MaxSize 3 and 3 stored items, the returned item is disposed. MaxSize 0 disposes
            // every return.
            if (items.Count >= MaxSize)
            {
                item.Dispose();
                return;
            }

            if (ResetType == PoolableResetType.ResetOnReturn)
            {
                item.Reset();
            }
            
            items.Add(item);
        }

        public virtual void Dispose()
        {
            // dispose all items
            for (var i = 0; i < items.Count; i++)
            {
                // Only stored items are disposed; items handed out are not tracked.
                items[i].Dispose();
            }

            // clear items array
            items.Clear();
        }
    }
}
