// Stand-in for TMPro.TMP_InputField (TextMesh Pro, not rebuilt): text, placeholder, focus and their UnityEvents, invokable by tests or a driver; no keyboard is shown.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] private Graphic m_Placeholder;

        private bool placeholderAssigned;
        private string current = "";

        public Graphic placeholder
        {
            get
            {
                if (m_Placeholder == null && !placeholderAssigned && PrefabParts.OnPlaceholder(this))
                {
                    m_Placeholder = PrefabParts.Child<TextMeshProUGUI>(this, "Placeholder");
                }
                return m_Placeholder;
            }
            set
            {
                m_Placeholder = value;
                placeholderAssigned = true;
            }
        }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        // Cut to characterLimit when one is set; a change raises onValueChanged, as in TMP.
        public string text
        {
            get => current;
            set
            {
                string next = value ?? "";
                if (characterLimit > 0 && next.Length > characterLimit)
                {
                    next = next.Substring(0, characterLimit);
                }
                if (next == current)
                {
                    return;
                }
                current = next;
                onValueChanged.Invoke(current);
            }
        }

        public override void Select()
        {
            base.Select();
            onSelect.Invoke(current);
        }

        public void ActivateInputField()
        {
            // Focus is given at once here, and nothing in this stub clears it again; TMP grants
            // focus on its next update and drops it when the field is deselected.
            isFocused = true;
        }

    }
}
