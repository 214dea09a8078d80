// Stand-in for the parts a Unity prefab wires into engine components (Unity engine, not rebuilt): on a placeholder object a
// component's own references (a scroll view's content, an input field's placeholder text, an image's sprite) are blank parts.
namespace UnityEngine
{
    internal static class PrefabParts
    {
        public static bool OnPlaceholder(Component component)
        {
            return !ReferenceEquals(component, null) && Host.IsPlaceholder(component.gameObject);
        }

        // A blank UI child carrying T, parented under the owner, as the prefab would have held it.
        public static T Child<T>(Component owner, string name) where T : Component
        {
            var child = new GameObject(name, false, true) { isPlaceholder = true, wireOnAdd = true };
            child.transform.SetParent(owner.transform, false);
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                return child.transform as T;
            }
            return child.AddComponent<T>();
        }
    }
}
