using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Parzival.UnityObject
{
    /// <summary>
    /// Extensions for destroying, finding and layering Unity objects.
    /// </summary>
    public static class UnityObjectExtensions
    {
        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public static T UnityObjectLoadPrefab<T>(string path) where T : Object
        {
            // Thin wrapper over UnityObjectUtils.LoadPrefab, so a missing asset is logged and null
            // is returned.
            return UnityObjectUtils.LoadPrefab<T>(path);
        }

        /// <summary>
        /// Destroys the object at the end of the frame; a component takes its game object with it. Does nothing when
        /// the object is null or already destroyed.
        /// </summary>
        public static void SafeDestroy(this Object unityObject)
        {
            // Unity's overloaded == also reports a destroyed object as null, so a second call on
            // the same object does nothing.
            if (unityObject == null)
            {
                return;
            }

            Object.Destroy(GetDestroyTarget(unityObject));
        }

        /// <summary>
        /// As SafeDestroy, but at once.
        /// </summary>
        public static void SafeDestroyImmediate(this Object unityObject)
        {
            if (unityObject == null)
            {
                return;
            }

            Object.DestroyImmediate(GetDestroyTarget(unityObject));
        }

        /// <summary>
        /// Destroys every child of the game object, keeping the object itself.
        /// </summary>
        public static void UnityObjectDestroyGameObjectChildren(this GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            var parentTransform = gameObject.transform;
            // Each child is detached before Destroy, which only takes effect at the end of the
            // frame. Detaching drops childCount at once, and walking backward keeps the indices
            // still to visit valid.
            for (var i = parentTransform.childCount - 1; i >= 0; i--)
            {
                var child = parentTransform.GetChild(i);
                // With false, Unity does not recompute a world pose for a child that is about to
                // go anyway.
                child.SetParent(null, false);
                Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Depth-first search of the descendants for the first transform named name.
        /// </summary>
        public static Transform FindRecursive(this Transform transform, string name)
        {
            // Pre-order search: a match deep under an earlier sibling wins over a later sibling.
            // The transform itself is never tested, and null is returned when nothing matches.
            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }

                var result = child.FindRecursive(name);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search of the descendants for the first transform whose name contains namePart.
        /// </summary>
        public static Transform FindNameContainsRecursive(this Transform transform, string namePart)
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                // string.Contains is ordinal and case-sensitive. An empty namePart matches the
                // first child, and a null namePart throws.
                if (child.name.Contains(namePart))
                {
                    return child;
                }

                var result = child.FindNameContainsRecursive(namePart);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Puts the game object and all its descendants on layer.
        /// </summary>
        public static void SetLayerRecursive(this GameObject gameObject, int layer)
        {
            // The game object must not be null; the recursion reaches every descendant, inactive
            // ones included.
            gameObject.layer = layer;

            var parentTransform = gameObject.transform;
            for (var i = 0; i < parentTransform.childCount; i++)
            {
                parentTransform.GetChild(i).gameObject.SetLayerRecursive(layer);
            }
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private static Object GetDestroyTarget(Object unityObject)
        {
            var component = unityObject as Component;
            // A component cannot outlive its game object, so the whole game object is destroyed.
            // Other objects, such as assets, are destroyed as they are.
            return component != null ? component.gameObject : unityObject;
        }
    }
}
