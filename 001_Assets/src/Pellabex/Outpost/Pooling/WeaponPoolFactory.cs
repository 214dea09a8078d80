using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Outpost.Pooling
{
    public class WeaponPoolFactory : IPoolableFactory
    {
        private string weaponId;
        private Object prefab;

        public WeaponPoolFactory(string id)
        {
            weaponId = id.Trim();
            // The FBX path is tried first and the prefab path is the fallback; Valid is false only
            // if both fail.
            prefab = AssetManager.LoadFromBundleAndPath("weapons", WeaponsPathUtils.WeaponFBXPath(weaponId));
            if (prefab == null)
            {
                prefab = AssetManager.LoadFromBundleAndPath("weapons", WeaponsPathUtils.WeaponPrefabPath(weaponId));
            }

            Valid = prefab != null;
        }

        public bool Valid { get; private set; }

        public IPoolable Create()
        {
            if (prefab == null)
            {
                return null;
            }

            GameObject instance = Object.Instantiate(prefab) as GameObject;
            // Just to be safe we parent here - we don't want them to appear in the editor hierarchy when selecting them while pooling or in play mode.
            instance.transform.SetParent(VfxPoolContainer.Instance.transform);
            instance.name = weaponId;
            
            // Make sure fbx has script.
            if (instance.GetComponent<WeaponView>() == null)
            {
                instance.AddComponent<WeaponView>();
            }

            // Create a new material instance for exclusive use
            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                // Each instance gets its own copy of the shared material, so changing one weapon's
                // material leaves the others using that asset untouched.
                r.material = new Material(r.sharedMaterial);
                // Every renderer is enabled, whatever its state in the source asset.
                r.enabled = true;
            }

            IPoolable poolableView = instance.GetComponent<IPoolable>();
            if (poolableView == null)
            {
                Debug.LogErrorFormat("Weapon '{0}' does not have an IPoolable component", weaponId);
                return null;
            }

            return poolableView;
        }
    }
}
