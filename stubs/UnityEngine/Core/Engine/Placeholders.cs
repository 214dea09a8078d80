// Stand-in for the game's art (Unity engine, not rebuilt): blank prefabs, sprites, clips... of the requested type, and the children a prefab would have wired.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Engine
{
    internal static class Placeholders
    {
        private const int MaxDepth = 4;
        private static readonly Dictionary<(string, Type), Object> cache = new();
        private static readonly ConcurrentDictionary<Type, Type> concreteCache = new();
        [ThreadStatic] private static List<Type> wiring;

        /// <summary>A blank asset standing for art at that path: a template GameObject outside any scene, a component on one, or a blank asset object.</summary>
        public static Object Asset(string path, Type type)
        {
            type ??= typeof(GameObject);
            if (cache.TryGetValue((path, type), out Object cached) && cached) return cached;
            string name = Path.GetFileNameWithoutExtension(path ?? "") ?? "";
            Object asset;
            if (type == typeof(GameObject) || type == typeof(Object)) asset = Template(name);
            else if (typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type);
                asset = concrete == null ? null : Template(name).AddComponent(concrete);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !Serialized.IsEngineType(type)) asset = null; // data, not art
            else if (type.IsAbstract || type.IsInterface || !typeof(Object).IsAssignableFrom(type)) asset = null;
            else
            {
                asset = (Object)Serialized.New(type);
                asset.name = name;
            }
            if (asset != null) cache[(path, type)] = asset;
            return asset;
        }

        public static GameObject Template(string name) => new GameObject(name, false, false) { isPlaceholder = true, wireOnAdd = true };

        public static void Reset() => cache.Clear();

        /// <summary>An abstract engine type (TMP_Text, Graphic, Renderer...) stands for the concrete one the prefab held; script types are taken as they are.</summary>
        public static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            if (!Serialized.IsEngineType(type) || type.IsInterface) return null;
            return concreteCache.GetOrAdd(type, a => a.Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && a.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => Depth(t)).ThenBy(t => t.Name.Length).FirstOrDefault());
        }

        private static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        /// <summary>Gives each serialized GameObject/Component field of a script that is still null a blank child carrying that type.</summary>
        public static void Wire(Component component)
        {
            Type type = component.GetType();
            if (Serialized.IsEngineType(type)) return;
            wiring ??= new List<Type>();
            if (wiring.Count >= MaxDepth) return;
            wiring.Add(type);
            try
            {
                foreach (FieldInfo f in Serialized.Fields(type))
                {
                    Type ft = f.FieldType;
                    if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)) continue;
                    if (f.GetValue(component) is Object existing && !ReferenceEquals(existing, null)) continue;
                    f.SetValue(component, WiredValue(component, f.Name, ft));
                }
            }
            finally { wiring.RemoveAt(wiring.Count - 1); }
        }

        private static Object WiredValue(Component owner, string fieldName, Type ft)
        {
            // A reference back to a type being wired points at the one up the tree, as prefabs do.
            if (wiring.Contains(ft)) return owner.owner.GetComponentInParent(ft, true);
            Type concrete = ft == typeof(GameObject) ? ft : Concrete(ft);
            if (concrete == null) return null;
            bool rect = owner.transform is RectTransform || concrete == typeof(RectTransform);
            var child = new GameObject(fieldName, false, rect) { isPlaceholder = true, wireOnAdd = true };
            child.transform.SetParent(owner.transform, false);
            if (concrete == typeof(GameObject)) return child;
            if (typeof(Transform).IsAssignableFrom(concrete)) return child.transform;
            return child.AddComponent(concrete);
        }
    }
}
