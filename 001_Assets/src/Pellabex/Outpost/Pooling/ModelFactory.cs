/*
 * Builds pool items from an asset looked up once by the raw id. Each Create clones it under the
 * VFX pool container, names the clone with the trimmed id and returns its IPoolable.
 */
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class ModelFactory : IPoolableFactory
    {
        private string modelId;

        private Object prefab;

        public ModelFactory(string id)
        {
            modelId = id.Trim();
            prefab = AssetManager.GetObject(id);
        }

        public IPoolable Create()
        {
            // Null is returned when the lookup found nothing or the clone has no IPoolable
            // component.
            if (prefab == null)
            {
                return null;
            }

            var go = (GameObject)Object.Instantiate(prefab);
            go.transform.SetParent(VfxPoolContainer.Instance.transform);
            go.name = modelId;

            var poolable = go.GetComponent<IPoolable>();
            if (poolable == null)
            {
                Debug.LogErrorFormat("Model '{0}' does not have an IPoolable component", modelId);
                return null;
            }
            
            return poolable;
        }
    }
}
