// Stand-in for com.just.joystick.Joystick (on-screen joystick UI component, a Unity plug-in not served on NuGet): a
// MonoBehaviour on the joystick's RectTransform that takes pointer down/drag/up from the EventSystem.
// Angle is in degrees clockwise from up (0 = up, 90 = right), as Atan2(x, y); Value is the handle's distance from the
// centre over the radius, 0..1. A pointer whose id is marked busy (held by something else) cannot grab a joystick.
// OnStartDrag when grabbed; OnUpdate(angle, value) on each drag, and every frame while dragging if ForceUpdate; on release
// OnStopDrag with the last angle and value, then OnUpdate with value 0. With UpdateDragPositionEnabled the joystick is
// carried along when the pointer goes past its rim, and goes back to its place on release.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.just.joystick
{
    public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        private const int NoPointer = int.MinValue;

        private static readonly HashSet<int> busyPointerIds = new HashSet<int>();

        [SerializeField] private RectTransform handle;
        [SerializeField] private float radius;

        private RectTransform rectTransform;
        private Vector2 restPosition;
        private bool restPositionKnown;

        public event Action<Joystick, float, float> OnUpdate;
        public event Action<Joystick> OnStartDrag;
        public event Action<Joystick> OnStopDrag;

        public bool Dragging { get; private set; }

        // The id of the pointer dragging the joystick; int.MinValue when none does.
        public int DraggingPointerId { get; private set; } = NoPointer;

        public float Angle { get; private set; }
        public float Value { get; private set; }
        public bool ForceUpdate { get; set; }
        public bool UpdateDragPositionEnabled { get; set; } = true;

        // Busy pointers ////

        public static void ClearBusyPointerIds()
        {
            busyPointerIds.Clear();
        }

        public void AddBusyPointerId(int pointerId)
        {
            busyPointerIds.Add(pointerId);
        }

        public void RemoveBusyPointerId(int pointerId)
        {
            busyPointerIds.Remove(pointerId);
        }

        // Pointer events ////

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Dragging || busyPointerIds.Contains(eventData.pointerId))
            {
                return;
            }

            RectTransform rect = GetRectTransform();
            if (!restPositionKnown)
            {
                restPosition = rect.anchoredPosition;
                restPositionKnown = true;
            }

            Dragging = true;
            DraggingPointerId = eventData.pointerId;
            Track(eventData);
            OnStartDrag?.Invoke(this);
            OnUpdate?.Invoke(this, Angle, Value);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!Dragging || eventData.pointerId != DraggingPointerId)
            {
                return;
            }

            Track(eventData);
            OnUpdate?.Invoke(this, Angle, Value);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!Dragging || eventData.pointerId != DraggingPointerId)
            {
                return;
            }

            Dragging = false;
            DraggingPointerId = NoPointer;
            OnStopDrag?.Invoke(this);

            Value = 0f;
            if (handle != null)
            {
                handle.anchoredPosition = Vector2.zero;
            }

            if (restPositionKnown)
            {
                GetRectTransform().anchoredPosition = restPosition;
            }

            OnUpdate?.Invoke(this, Angle, Value);
        }

        // Private methods ////

        private void Update()
        {
            if (Dragging && ForceUpdate)
            {
                OnUpdate?.Invoke(this, Angle, Value);
            }
        }

        private void OnDisable()
        {
            if (!Dragging)
            {
                return;
            }

            // a hidden joystick lets its pointer go
            Dragging = false;
            DraggingPointerId = NoPointer;
            OnStopDrag?.Invoke(this);
            Value = 0f;
            OnUpdate?.Invoke(this, Angle, Value);
        }

        private RectTransform GetRectTransform()
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
                if (rectTransform == null)
                {
                    rectTransform = gameObject.AddComponent<RectTransform>();
                }
            }

            return rectTransform;
        }

        private float Radius(RectTransform rect)
        {
            if (radius > 0f)
            {
                return radius;
            }

            float size = Math.Min(rect.rect.width, rect.rect.height) / 2f;
            return size > 0f ? size : 1f;
        }

        private void Track(PointerEventData eventData)
        {
            RectTransform rect = GetRectTransform();
            Canvas canvas = GetComponentInParent<Canvas>();
            Camera eventCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventCamera, out Vector2 local))
            {
                return;
            }

            float r = Radius(rect);
            float distance = (float)Math.Sqrt(local.x * local.x + local.y * local.y);
            if (distance > 0f)
            {
                float angle = (float)(Math.Atan2(local.x, local.y) * 180.0 / Math.PI);
                Angle = angle < 0f ? angle + 360f : angle;
            }

            if (distance > r && UpdateDragPositionEnabled)
            {
                // carry the joystick so that its rim stays under the pointer
                float excess = (distance - r) / distance;
                Vector2 anchored = rect.anchoredPosition;
                rect.anchoredPosition = new Vector2(anchored.x + local.x * excess, anchored.y + local.y * excess);
            }

            float clamped = Math.Min(distance, r);
            Value = clamped / r;
            if (handle != null)
            {
                handle.anchoredPosition = distance > 0f ? new Vector2(local.x / distance * clamped, local.y / distance * clamped) : Vector2.zero;
            }
        }
    }
}
