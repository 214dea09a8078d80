// Stand-in for UnityEngine.GameObject (Unity engine, not rebuilt): components, active state, scene membership, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Engine.SceneData sceneData;
        internal bool activeFlag = true;
        internal bool isPlaceholder;   // stands for art that does not exist: GetComponent adds what the prefab would carry
        internal bool wireOnAdd;       // added components get their serialized reference fields wired with blank children
        private string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Component transform = rect ? new RectTransform() : new Transform();
            transform.owner = this;
            this.components.Add(transform);
            Engine.Scenes.AddNewRoot(this);
            if (components == null) return;
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool inScene, bool rect)
        {
            this.name = name;
            Component transform = rect ? new RectTransform() : new Transform();
            transform.owner = this;
            components.Add(transform);
            if (inScene) Engine.Scenes.AddNewRoot(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any non-empty string is kept as the tag in this stub, and an empty one becomes Untagged;
        /// Unity reports an error for a tag not defined in the project's tag list.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneData);

        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => !isDestroyed && sceneData != null && activeFlag && (transform.parentTransform == null || transform.parentTransform.owner.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool before = activeInHierarchy;
            activeFlag = value;
            Engine.LifeCycle.HierarchyActivityChanged(this, before);
        }

        public bool CompareTag(string tag) => tagValue == tag;

        // Components ////

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && transform is not RectTransform) UpgradeToRectTransform();
                return transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            // No DisallowMultipleComponent check is made, so a second component of such a type is
            // added; Unity refuses to add it.
            var component = (Component)Engine.Cloner.NewInstance(componentType);
            component.owner = this;
            components.Add(component);
            Engine.Serialized.ApplyDefaults(component);
            // This wiring has no Unity counterpart: Unity's AddComponent never creates child
            // objects to fill a new component's reference fields.
            if (wireOnAdd || isPlaceholder) Engine.Placeholders.Wire(component);
            Engine.LifeCycle.ComponentAdded(component);
            return component;
        }

        /// <summary>Unity swaps a Transform for a RectTransform when a UI component needs one.</summary>
        internal void UpgradeToRectTransform()
        {
            Transform old = transform;
            var rect = new RectTransform { owner = this };
            rect.CopyPose(old);
            rect.parentTransform = old.parentTransform;
            rect.children.AddRange(old.children);
            foreach (Transform c in rect.children) c.parentTransform = rect;
            List<Transform> siblings = old.parentTransform != null ? old.parentTransform.children : sceneData?.roots;
            if (siblings != null) siblings[siblings.IndexOf(old)] = rect;
            components[0] = rect;
            old.isDestroyed = true;
        }

        internal IEnumerable<Component> Live => components.Where(c => IsAlive(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            // On a placeholder, a missing component type is added and returned; Unity's
            // GetComponent never adds a component and gives null instead.
            if (isPlaceholder && !isDestroyed && typeof(Component).IsAssignableFrom(type) && !Engine.Placeholders.AddedByCode.Contains(type) && Engine.Placeholders.Concrete(type) is Type concrete)
                return AddComponent(concrete);
            return null;
        }

        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Live.OfType<T>()); }
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in SelfAndDescendants(includeInactive))
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            if (isPlaceholder) return GetComponent(type);
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.Live.Where(type.IsInstanceOfType)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(g => g.Live).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => SelfAndAncestors(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            // Unity walks inactive objects only when asked to (for a prefab outside any scene, activeSelf along the chain counts).
            if (!includeInactive && !ActiveChain(this)) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                yield return g;
                List<Transform> children = g.transform.children;
                for (int i = children.Count - 1; i >= 0; i--)
                    if (includeInactive || children[i].owner.activeFlag) stack.Push(children[i].owner);
            }
        }

        private static bool ActiveChain(GameObject g)
        {
            for (Transform t = g.transform; t != null; t = t.parentTransform)
                if (!t.owner.activeFlag) return false;
            return true;
        }

        private IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentTransform)
                if (includeInactive || ActiveChain(t.owner)) yield return t.owner;
        }

        // Find ////

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject root in Engine.Scenes.AllSceneObjects().Where(g => g.transform.parentTransform == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t != null && t.owner.activeInHierarchy) return t.owner;
                }
                return null;
            }
            return Engine.Scenes.AllSceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
