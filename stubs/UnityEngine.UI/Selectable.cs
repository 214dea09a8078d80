// Stand-in for UnityEngine.UI.Selectable, Button, Toggle and Slider (Unity UI, not rebuilt): interactable, isOn, value and their UnityEvents, invokable by tests or a driver.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        private Graphic assignedTargetGraphic;

        public bool interactable { get; set; } = true;

        // Unity sets the target graphic to the Graphic on the same object when the component is added.
        public Graphic targetGraphic
        {
            get => assignedTargetGraphic != null ? assignedTargetGraphic : GetComponent<Graphic>();
            set => assignedTargetGraphic = value;
        }

        public Image image
        {
            get
            {
                var found = targetGraphic as Image;
                return found == null && PrefabParts.OnPlaceholder(this) ? GetComponent<Image>() : found;
            }
            set => targetGraphic = value;
        }
        public Transition transition { get; set; } = Transition.ColorTint;

        // Unity: interactable only while every enclosing CanvasGroup allows interaction.
        public virtual bool IsInteractable() => interactable && CanvasGroup.Allows(transform, false);

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(gameObject);
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on = true;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        // Setting a new value raises onValueChanged, as in Unity.
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        // Clamped to [minValue, maxValue] (rounded with wholeNumbers); a change raises onValueChanged, as in Unity.
        public float value
        {
            get => current;
            set
            {
                float next = Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
                if (wholeNumbers)
                {
                    next = Mathf.Round(next);
                }
                if (current == next)
                {
                    return;
                }
                current = next;
                onValueChanged.Invoke(current);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) => UpdateDrag(eventData);

        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

        // Unity: the pointer's place along the slider's rectangle, left to right, sets the value.
        private void UpdateDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || transform is not RectTransform rect
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, null, out Vector2 local) || rect.rect.width <= 0f)
            {
                return;
            }
            value = Mathf.Lerp(minValue, maxValue, Mathf.Clamp01((local.x - rect.rect.xMin) / rect.rect.width));
        }
    }
}
