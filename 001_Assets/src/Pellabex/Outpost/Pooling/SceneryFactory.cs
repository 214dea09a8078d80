/*
 * Pool factory for a prefab passed to the constructor: Create clones it, places the clone under
 * the VFX pool container when one exists, and returns its IPoolable component switched off, or
 * null if there is no prefab or no such component.
 */
using System;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Outpost.Pooling
{
    public class SceneryFactory : IPoolableFactory
    {
        private string path;
        private GameObject prefab;

        public SceneryFactory(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public IPoolable Create()
        {
            if (prefab == null)
            {
                return null;
            }

            GameObject instance = GameObject.Instantiate(prefab);
            if(VfxPoolContainer.Instance != null)
            {
                instance.transform.SetParent(VfxPoolContainer.Instance.transform);
            }

            IPoolable poolableView = instance.GetComponent<IPoolable>();
            if (poolableView == null)
            {
                Debug.LogErrorFormat("Model '{0}' does not have an IPoolable component", prefab.name);
                return null;
            }

            // Deactivated only on the success path, so pooled copies stay hidden until the pool
            // hands them out.
            instance.SetActive(false);
            return poolableView;
        }
    }
}
