// Stand-in for UnityEngine.UI.ScrollRect (Unity UI, not rebuilt): keeps the normalised scroll position and moves the content to match where the rectangles allow; drags move it by the pointer.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;

        private bool contentAssigned;
        private Vector2 normalized;
        private Vector2 dragStartPointer;
        private Vector2 dragStartNormalized;
        private bool dragging;

        public RectTransform content
        {
            get
            {
                if (m_Content == null && !contentAssigned && PrefabParts.OnPlaceholder(this))
                {
                    m_Content = PrefabParts.Child<RectTransform>(this, "Content");
                }
                return m_Content;
            }
            set
            {
                m_Content = value;
                contentAssigned = true;
            }
        }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public float horizontalNormalizedPosition
        {
            get => normalized.x;
            set => SetNormalizedPosition(value, 0);
        }

        // The position is kept as given; when the content overflows the view on that axis the content is moved
        // so that 0 shows its left/bottom edge and 1 its right/top edge, as in Unity.
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            float before = axis == 0 ? normalized.x : normalized.y;
            if (axis == 0)
            {
                normalized.x = value;
            }
            else
            {
                normalized.y = value;
            }
            MoveContent(value, axis);
            if (!Mathf.Approximately(before, value))
            {
                onValueChanged.Invoke(normalized);
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Any pointer button starts a drag here; Unity's ScrollRect ignores drags that are not
            // made with the left button.
            if (!IsActive())
            {
                return;
            }
            dragStartPointer = eventData.position;
            dragStartNormalized = normalized;
            dragging = true;
        }

        // Dragging the pointer right or up by the hidden length moves the position from 1 to 0, clamped.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !IsActive())
            {
                return;
            }
            Vector2 pointerDelta = eventData.position - dragStartPointer;
            if (horizontal)
            {
                float hidden = Hidden(0);
                if (hidden > 0f)
                {
                    SetNormalizedPosition(Mathf.Clamp01(dragStartNormalized.x - pointerDelta.x / hidden), 0);
                }
            }
            if (vertical)
            {
                float hidden = Hidden(1);
                if (hidden > 0f)
                {
                    SetNormalizedPosition(Mathf.Clamp01(dragStartNormalized.y - pointerDelta.y / hidden), 1);
                }
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            // Scrolling stops as soon as the drag ends here; Unity's ScrollRect can keep the
            // content moving with inertia and spring it back when the movement type is elastic.
            dragging = false;
        }

        // Geometry ////

        private RectTransform View => transform as RectTransform;

        // content length beyond the view on an axis, in view space
        private float Hidden(int axis)
        {
            if (!ContentBounds(out float contentMin, out float contentMax, axis) || View == null)
            {
                return 0f;
            }
            Rect view = View.rect;
            float viewSize = axis == 0 ? view.width : view.height;
            return (contentMax - contentMin) - viewSize;
        }

        private void MoveContent(float value, int axis)
        {
            float hidden = Hidden(axis);
            if (hidden <= 0f || !ContentBounds(out float contentMin, out float contentMax, axis))
            {
                return;
            }
            Rect view = View.rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float offset = (viewMin - value * hidden) - contentMin;
            Vector2 anchored = content.anchoredPosition;
            if (axis == 0)
            {
                anchored.x += offset;
            }
            else
            {
                anchored.y += offset;
            }
            content.anchoredPosition = anchored;
        }

        private bool ContentBounds(out float min, out float max, int axis)
        {
            min = max = 0f;
            RectTransform c = content;
            if (c == null || View == null)
            {
                return false;
            }
            Rect rect = c.rect;
            Vector3 a = View.InverseTransformPoint(c.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0f)));
            Vector3 b = View.InverseTransformPoint(c.TransformPoint(new Vector3(rect.xMax, rect.yMax, 0f)));
            min = axis == 0 ? Mathf.Min(a.x, b.x) : Mathf.Min(a.y, b.y);
            max = axis == 0 ? Mathf.Max(a.x, b.x) : Mathf.Max(a.y, b.y);
            return true;
        }
    }
}
