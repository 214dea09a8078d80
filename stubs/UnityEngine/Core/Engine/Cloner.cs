// Stand-in for Unity's Instantiate (Unity engine, not rebuilt): clones an object with its children and components, remapping references inside the clone.
using System;
using System.Collections.Generic;

namespace UnityEngine.Engine
{
    internal static class Cloner
    {
        public static Object NewInstance(Type type) => (Object)Serialized.New(type);

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original.isDestroyed) throw new MissingReferenceException("The object of type '" + original.GetType().Name + "' has been destroyed but you are still trying to access it.");

            GameObject source = original as GameObject ?? (original as Component)?.owner;
            if (source == null)
            {
                Object copy = NewInstance(original.GetType());
                Serialized.CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) LifeCycle.ScriptableObjectCreated(so);
                return copy;
            }

            // A prefab that stands for missing art becomes a UI object when placed under UI.
            bool forceRect = source.isPlaceholder && parent is RectTransform;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map, forceRect);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component c && c is not Transform) Serialized.CopyFields(c, pair.Value, map);
            clone.name = source.name + "(Clone)";


            Scenes.AddNewRoot(clone);
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation ?? Quaternion.identity;
            }
            if (parent != null) clone.transform.SetParent(parent, position.HasValue || worldPositionStays);
            if (clone.activeInHierarchy && !(clone.sceneData?.building ?? false)) LifeCycle.ActivateTree(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, bool forceRect)
        {
            // Unity keeps whatever Transform type the prefab has, whatever the parent. Here a
            // placeholder cloned under a RectTransform parent gets a RectTransform, and so do its
            // placeholder children.
            var go = new GameObject(source.name, false, source.transform is RectTransform || (forceRect && source.isPlaceholder))
            {
                activeFlag = source.activeFlag, layer = source.layer, tag = source.tag, hideFlags = source.hideFlags,
                isPlaceholder = source.isPlaceholder, wireOnAdd = source.wireOnAdd,
            };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyPose(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)NewInstance(c.GetType());
                copy.owner = go;
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.owner.isDestroyed) continue;
                GameObject childClone = CloneTree(child.owner, map, forceRect);
                childClone.transform.parentTransform = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }
    }
}

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
