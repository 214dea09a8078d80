/*
 * Pool factory for a VFX prefab looked up by id in the vfx asset bundle. Valid tells callers
 * whether the load succeeded, and Create clones the prefab under the pool container and returns
 * its IPoolable component.
 */
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Outpost.Pooling
{
    public class VfxPoolFactory : IPoolableFactory
    {
        private string vfxId;
        private Object prefab;

        public VfxPoolFactory(string id)
        {
            // Surrounding whitespace is trimmed, so " puff " loads and names the same prefab as
            // "puff".
            vfxId = id.Trim();
            var vfxPrefabPath = VfxPathUtils.VfxPrefabPath(vfxId.Trim());
            prefab = AssetManager.LoadFromBundleAndPath("vfx", vfxPrefabPath);
            Valid = prefab != null;
        }

        public bool Valid { get; private set; }

        public IPoolable Create()
        {
            if (prefab == null)
            {
                return null;
            }

            GameObject instance = GameObject.Instantiate(prefab) as GameObject;
            // Just to be safe we parent here
            instance.transform.SetParent(VfxPoolContainer.Instance.transform);
            // Naming the clone after the id drops the "(Clone)" suffix Unity gives instantiated
            // objects.
            instance.name = vfxId;
            IPoolable poolableView = instance.GetComponent<IPoolable>();
            if (poolableView == null)
            {
                Debug.LogErrorFormat("VFX '{0}' does not have an IPoolable component", vfxId);
                return null;
            }

            return poolableView;
        }
    }
}
