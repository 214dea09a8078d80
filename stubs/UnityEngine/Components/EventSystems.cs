// Stand-in for UnityEngine.EventSystems (Unity UI package, not rebuilt): EventSystem with a real raycast over the UI rectangles, event data and handler interfaces; input is delivered by tests or a driver.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    /// <summary>Sends an event to the handlers of one object, or of the first object up its hierarchy that has one, as the EventSystem does.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, e) => h.OnInitializePotentialDrag((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag((PointerEventData)e);

        // Every enabled handler of T on the object; exceptions are logged, as Unity does.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            bool handled = false;
            foreach (T handler in target != null && target.activeInHierarchy ? target.GetComponents<T>() : new T[0])
            {
                if (handler is Behaviour behaviour && !behaviour.isActiveAndEnabled) continue;
                handled = true;
                try { functor(handler, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handled;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            Execute(handler, eventData, callbackFunction);
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                foreach (T handler in t.gameObject.GetComponents<T>())
                    if (handler is not Behaviour behaviour || behaviour.isActiveAndEnabled) return t.gameObject;
            }
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
        UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14,
        Submit = 15, Cancel = 16
    }

    /// <summary>The inspector's event trigger that a prefab puts on a part: each entry calls its handlers on one pointer event.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [System.Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData>
        {
        }

        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);

        /// <summary>
        /// Only the six pointer and drag events above reach this method, so entries for enter,
        /// exit, drop, scroll, select, deselect, move, submit, cancel, update-selected and
        /// potential drag never run, whereas Unity's EventTrigger receives all of those.
        /// </summary>
        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback.Invoke(eventData);
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance { get; set; }
        public int depth { get; set; }
        public int sortingOrder { get; set; }
        public Vector2 screenPosition { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        private static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        protected BaseRaycaster()
        {
            raycasters.Add(this);
        }

        internal static IEnumerable<BaseRaycaster> Active
        {
            get
            {
                raycasters.RemoveAll(r => ReferenceEquals(r, null) || r.isDestroyed);
                return raycasters.FindAll(r => r.gameObject != null && r.IsActive());
            }
        }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private static EventSystem assigned;

        public EventSystem()
        {
            systems.Add(this);
        }

        // Unity: the first enabled event system, unless one was assigned.
        public static EventSystem current
        {
            get
            {
                if (assigned != null && assigned.IsActive())
                {
                    return assigned;
                }
                systems.RemoveAll(s => ReferenceEquals(s, null) || s.isDestroyed);
                return systems.Find(s => s.gameObject != null && s.IsActive());
            }
            set => assigned = value;
        }

        public int pixelDragThreshold { get; set; } = 10;
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Unity sends deselect to the previous object and select to the new one, and ignores a
        /// call made while a selection change is under way; this stub only records the object and
        /// sends no events.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        // Every active raycaster's hits, topmost first (higher canvas sorting order, then later in draw order); the part a
        // driver presses by name at that point first, as its prefab's raycast target under the finger would be.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in BaseRaycaster.Active)
            {
                raycaster.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort((a, b) =>
            {
                // Unity's ordering also weighs the raycasters' event cameras and the hits' sorting
                // layers before sorting order; here only sorting order, then depth, then distance
                // decide, so hits from different canvases or cameras compare on those three alone.
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                return a.distance.CompareTo(b.distance);
            });
            if (pressed != null && pressedPoint == eventData.position)
            {
                raycastResults.Insert(0, new RaycastResult { gameObject = pressed, screenPosition = pressedPoint });
            }
        }

        private static GameObject pressed;
        private static Vector2 pressedPoint;

        /// <summary>Host side: the part a driver's finger presses at that point (the driver sends its events), or none.</summary>
        public static void SimulatePress(GameObject part, Vector2 point)
        {
            pressed = part;
            pressedPoint = point;
        }
    }
}
