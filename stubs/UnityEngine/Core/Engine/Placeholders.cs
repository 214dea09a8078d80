// Stand-in for the game's art (Unity engine, not rebuilt): blank prefabs, sprites, clips... of the requested type, and the children a prefab would have wired.
using System;
using System.Collections;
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

        /// <summary>Serialized arrays the code reads by a fixed count (set by the host): the declaring type and field, how many
        /// blank elements the prefab holds, and the array under whose elements they sit (null: under the owner).</summary>
        public static readonly Dictionary<(Type, string), (int count, string under)> Arrays = new();

        /// <summary>Wired parts that the prefab holds inactive (set by the host): the declaring type and field.</summary>
        public static readonly HashSet<(Type, string)> InactiveParts = new();

        /// <summary>Serialized numbers the code computes with, as the prefab holds them (set by the host): the declaring type and
        /// field, or the script's own type and field where each subclass's prefab holds its own value.</summary>
        public static readonly Dictionary<(Type, string), object> Values = new();

        /// <summary>Wired fields holding a part that another script of the same prefab holds (set by the host): the declaring
        /// type and field, and that script's type and field (found under the same root, wired before).</summary>
        public static readonly Dictionary<(Type, string), (Type, string)> PartsOf = new();

        /// <summary>The script a blank prefab carries, by the longest start of its name (set by the host): what its pool or view asks it for.</summary>
        public static readonly Dictionary<string, Type> Scripts = new();

        /// <summary>Wired parts whose inspector handlers are named after another spelling of the field (set by the host).</summary>
        public static readonly Dictionary<(Type, string), string> HandlerNames = new();

        /// <summary>Wired parts that the prefab holds inside a container of their own (set by the host): the declaring
        /// type and field, and the container's name (a blank child of the owner).</summary>
        public static readonly Dictionary<(Type, string), string> PartContainers = new();

        /// <summary>Serialized references that the prefab points at a part wired elsewhere under the same root (set by the
        /// host): the declaring type and field. Once the root is wired they take the root's other part of that type.</summary>
        public static readonly HashSet<(Type, string)> SharedParts = new();

        /// <summary>Event triggers the prefab puts on a part (set by the host): the declaring type, the part (a wired field's
        /// part, or a blank child of that name), the pointer event and the owner's public method it calls.</summary>
        public static readonly List<(Type owner, string part, EventSystems.EventTriggerType id, string method)> Triggers = new();

        /// <summary>The capsule collider a blank prefab holds, by the longest start of its name (set by the host): radius and
        /// height, standing on the object's origin.</summary>
        public static readonly Dictionary<string, (float radius, float height)> Colliders = new();

        /// <summary>Scripts only the code adds (set by the host): no prefab carries them, so a blank object's GetComponent finds none.</summary>
        public static readonly HashSet<Type> AddedByCode = new();

        /// <summary>A blank asset standing for art at that path: a template GameObject outside any scene, a component on one, or a blank asset object.</summary>
        public static Object Asset(string path, Type type)
        {
            type ??= typeof(GameObject);
            if (Cached(path, type) is Object cached) return cached;
            string name = Path.GetFileNameWithoutExtension(path ?? "") ?? "";
            Object asset;
            if (type == typeof(GameObject) || type == typeof(Object)) asset = Template(name);
            else if (typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type);
                asset = concrete == null ? null : Template(name).AddComponent(concrete);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !Serialized.IsEngineType(type)) asset = null; // data, not art
            else asset = typeof(Object).IsAssignableFrom(type) && Concrete(type) is Type concrete ? BlankAsset(concrete, name) : null;
            if (asset is GameObject model && Path.GetExtension(path ?? "").Equals(".fbx", StringComparison.OrdinalIgnoreCase))
                model.AddComponent<MeshRenderer>().gameObject.AddComponent<MeshFilter>();   // an imported model holds its mesh
            if (asset != null) cache[(path, type)] = asset;
            return asset;
        }

        public static Object Cached(string path, Type type) => cache.TryGetValue((path, type), out Object o) && o ? o : null;
        public static Object Remember(string path, Type type, Object asset) => cache[(path, type)] = asset;

        public static GameObject Template(string name) => Carry(new GameObject(name, false, false) { isPlaceholder = true, wireOnAdd = true });

        private static GameObject Carry(GameObject prefab)
        {
            string Fitting(IEnumerable<string> starts) => starts.Where(k => prefab.name.StartsWith(k, StringComparison.Ordinal)).MaxBy(k => k.Length);   // the longest start that fits
            string prefix = Fitting(Scripts.Keys);
            if (prefix != null) prefab.AddComponent(Scripts[prefix]);
            string shape = Fitting(Colliders.Keys);
            if (shape != null)
            {
                (float radius, float height) = Colliders[shape];
                CapsuleCollider collider = prefab.AddComponent<CapsuleCollider>();
                (collider.radius, collider.height, collider.center) = (radius, height, Vector3.up * (height * 0.5f));
            }
            return prefab;
        }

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

        /// <summary>Gives each serialized field of a script that is still null what the prefab would have held: a blank child carrying
        /// the GameObject/Component type, a blank engine asset (material, mixer, sprite...), or for a data asset (script
        /// ScriptableObject) the one named after its type under Resources, if there is one.</summary>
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
                    if (Arrays.TryGetValue((f.DeclaringType, f.Name), out (int count, string under) array) && (f.GetValue(component) as IList)?.Count is null or 0)
                    {
                        f.SetValue(component, ArrayValue(component, f, array.count, array.under));
                        continue;
                    }
                    if (PartsOf.TryGetValue((f.DeclaringType, f.Name), out (Type type, string field) shared)
                        && component.transform.root.gameObject.GetComponentInChildren(shared.type, true) is Component holder)
                    {
                        f.SetValue(component, Serialized.Fields(holder.GetType()).First(h => h.Name == shared.field).GetValue(holder));
                        continue;
                    }
                    if (Values.TryGetValue((type, f.Name), out object value) || Values.TryGetValue((f.DeclaringType, f.Name), out value))
                    {
                        f.SetValue(component, value);
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(ft) || f.GetValue(component) is Object existing && !ReferenceEquals(existing, null)) continue;
                    if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) f.SetValue(component, WiredValue(component, f.Name, ft));
                    else if (!Serialized.IsEngineType(ft)) f.SetValue(component, typeof(ScriptableObject).IsAssignableFrom(ft) ? DataAsset(ft) : null);
                    else if (Concrete(ft) is Type asset && asset != typeof(Object)) f.SetValue(component, BlankAsset(asset, f.Name));
                }
            }
            finally { wiring.RemoveAt(wiring.Count - 1); }
            foreach ((Type owner, string part, EventSystems.EventTriggerType id, string method) in Triggers.Where(t => t.owner == type))
            {
                Transform at = component.transform.Find(part) ?? new GameObject(part, false, component.transform is RectTransform) { wireOnAdd = true }.transform;
                at.SetParent(component.transform, false);
                var entry = new EventSystems.EventTrigger.Entry { eventID = id };
                entry.callback.AddPersistentCall(component, type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public));
                (at.GetComponents<EventSystems.EventTrigger>().FirstOrDefault() ?? at.gameObject.AddComponent<EventSystems.EventTrigger>()).triggers.Add(entry);
            }
            if (wiring.Count == 0) Share(component);
        }

        // The shared references under a root that has been wired: each takes the root's other part of its type, and the
        // blank part wired for it goes.
        private static void Share(Component root)
        {
            foreach ((Type owner, string field) in SharedParts)
            {
                foreach (Component c in root.owner.GetComponentsInChildren(owner, true))
                {
                    FieldInfo f = Serialized.Fields(c.GetType()).First(x => x.Name == field);
                    if (f.GetValue(c) is not Component blank || !Host.IsPlaceholder(blank.gameObject)) continue;
                    Component shared = root.owner.GetComponentsInChildren(f.FieldType, true).FirstOrDefault(o => !Under(o.transform, blank.transform));
                    if (shared == null) continue;
                    f.SetValue(c, shared);
                    Object.Destroy(blank.gameObject);
                }
            }
        }

        private static bool Under(Transform t, Transform ancestor)
        {
            for (; t != null; t = t.parent) if (t == ancestor) return true;
            return false;
        }

        // The array's blank elements, named after the field and their index; each part's events call the owner's method
        // named after the field's singular with the element's index (optionButtons[1].onClick -> OptionButtonClick(1)).
        private static IList ArrayValue(Component owner, FieldInfo f, int count, string under)
        {
            Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
            IList parents = under == null ? null : Serialized.Fields(owner.GetType()).First(p => p.Name == under).GetValue(owner) as IList;
            IList list = f.FieldType.IsArray ? Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(f.FieldType);
            for (int i = 0; i < count; i++)
            {
                object parent = parents != null && i < parents.Count ? parents[i] : owner;
                Transform at = parent is GameObject go ? go.transform : ((Component)parent).transform;
                object value;
                if (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element))
                {
                    var child = new GameObject(f.Name + i, false, owner.transform is RectTransform) { wireOnAdd = true };
                    child.transform.SetParent(at, false);
                    Type concrete = element == typeof(GameObject) ? null : Concrete(element);
                    Component part = concrete == null || typeof(Transform).IsAssignableFrom(concrete) ? null : child.AddComponent(concrete);
                    BindEvents(owner, f.Name.EndsWith("s") ? f.Name.Substring(0, f.Name.Length - 1) : f.Name, part, i);
                    value = element == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(element) ? child.transform : part;
                }
                else
                {
                    value = Concrete(element) is Type asset ? BlankAsset(asset, f.Name + i) : null;
                }
                if (list is Array a) a.SetValue(value, i); else list.Add(value);
            }
            return list;
        }

        private static Object BlankAsset(Type type, string name)
        {
            var asset = (Object)Serialized.New(type);
            asset.name = name;
            return asset;
        }

        private static Object DataAsset(Type type)
        {
            string root = Resources.Root;
            string file = Directory.Exists(root) ? Directory.EnumerateFiles(root, type.Name + ".json", SearchOption.AllDirectories).OrderBy(f => f.Length).FirstOrDefault() : null;
            return file == null ? null : Resources.Load(Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/'), type);
        }

        private static Object WiredValue(Component owner, string fieldName, Type ft)
        {
            // A reference back to a type being wired points at the one up the tree, as prefabs do.
            if (wiring.Contains(ft)) return owner.owner.GetComponentInParent(ft, true);
            Type concrete = ft == typeof(GameObject) ? ft : Concrete(ft);
            if (concrete == null) return null;
            // a container made for a part declared before it (PartContainers) is that field's own object
            if (concrete == typeof(GameObject) && PartContainers.ContainsValue(fieldName) && owner.transform.Find(fieldName) is Transform made) return made.gameObject;
            bool rect = owner.transform is RectTransform || concrete == typeof(RectTransform);
            var child = new GameObject(fieldName, false, rect) { isPlaceholder = true, wireOnAdd = true };
            Transform at = owner.transform;
            if (PartContainers.TryGetValue((owner.GetType(), fieldName), out string container))
            {
                at = at.Find(container) ?? new GameObject(container, false, rect || typeof(EventSystems.UIBehaviour).IsAssignableFrom(concrete)) { wireOnAdd = true }.transform;   // a UI part's container is a UI object
                at.SetParent(owner.transform, false);
            }
            child.transform.SetParent(at, false);
            if (InactiveParts.Contains((owner.GetType(), fieldName))) child.SetActive(false);
            bool named = HandlerNames.TryGetValue((owner.GetType(), fieldName), out string handlerName);
            // a button's game object the code shows and hides, whose handler the table names, carries its button
            if (concrete == typeof(GameObject) && named) BindEvents(owner, handlerName, child.AddComponent<UI.Button>());
            if (concrete == typeof(GameObject)) return Carry(child);
            if (typeof(Transform).IsAssignableFrom(concrete)) return child.transform;
            Component wired = child.AddComponent(concrete);
            BindEvents(owner, named ? handlerName : fieldName, wired);
            return wired;
        }

        /// <summary>The inspector wiring a prefab holds for a UI part: each UnityEvent of the part (onClick, onValueChanged,
        /// onSelect, onEndEdit...) calls the owner's public method named after the field and the event, as the project names
        /// them (acceptButton.onClick -> AcceptButtonClick, inputField.onSelect -> InputFieldSelected), when there is one.</summary>
        private static void BindEvents(Component owner, string fieldName, Component part, int index = -1)
        {
            if (part == null || string.IsNullOrEmpty(fieldName)) return;
            string field = char.ToUpperInvariant(fieldName[0]) + fieldName.Substring(1);
            const BindingFlags Public = BindingFlags.Instance | BindingFlags.Public;
            IEnumerable<(string name, Type type, Func<object> get)> events =
                part.GetType().GetProperties(Public).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
                    .Select(p => (p.Name, p.PropertyType, (Func<object>)(() => p.GetValue(part))))
                .Concat(part.GetType().GetFields(Public).Select(f => (f.Name, f.FieldType, (Func<object>)(() => f.GetValue(part)))));
            foreach ((string name, Type type, Func<object> get) in events)
            {
                if (!typeof(Events.UnityEventBase).IsAssignableFrom(type) || name.Length < 3 || !name.StartsWith("on")) continue;
                string ev = name.Substring(2);
                Type[] args = EventArguments(type);
                // the owner's method, else (a part of a sub-view the prefab wired to its parent view) the nearest script's up the tree
                foreach (Component target in new[] { owner }.Concat(owner.owner.GetComponentsInParent<MonoBehaviour>(true).Where(c => c != owner && !Serialized.IsEngineType(c.GetType()))))
                {
                    MethodInfo method = new[] { field + ev, field + ev + "ed", field + ev + "d", "On" + field + ev }
                        .Select(n => target.GetType().GetMethods(Public).FirstOrDefault(m => m.Name == n && m.ReturnType == typeof(void) && (index < 0 ? Fits(m, args) : TakesIndex(m))))
                        .FirstOrDefault(m => m != null);
                    if (method == null) continue;
                    if (get() is Events.UnityEventBase unityEvent) unityEvent.AddPersistentCall(target, method, index < 0 ? null : new object[] { index });
                    break;
                }
            }
        }

        private static Type[] EventArguments(Type eventType)
        {
            for (Type t = eventType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.Namespace == "UnityEngine.Events") return t.GetGenericArguments();
            return Type.EmptyTypes;
        }

        private static bool TakesIndex(MethodInfo method) => method.GetParameters() is { Length: 1 } ps && ps[0].ParameterType == typeof(int);

        private static bool Fits(MethodInfo method, Type[] args)
        {
            ParameterInfo[] ps = method.GetParameters();
            return ps.Length == 0 || (ps.Length == args.Length && ps.Select((p, i) => p.ParameterType.IsAssignableFrom(args[i])).All(x => x));
        }
    }
}
