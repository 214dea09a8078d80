/*
 * A clickable radio-button element that swaps between two background objects to show whether it is
 * selected. When clicks are enabled, a pointer click raises RadioButtonSelected with itself as the
 * source. Select and Deselect only change the visuals, so a listener such as a group decides which
 * button counts as selected.
 */
using Pellabex.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Kumite
{
    public class SelectionRadioButton : MonoBehaviour, IRadioButton, IPointerClickHandler
    {
        [SerializeField]
        private GameObject selectedBackground;
        [SerializeField]
        private GameObject deselectedBackground;

        /// <summary>
        /// Starts false, so clicks are ignored until Enable is called.
        /// </summary>
        private bool clickEnabled;

        public event RadioButtonSelectedEventHandler RadioButtonSelected;

        public void Select()
        {
            selectedBackground.gameObject.SetActive(true);
            deselectedBackground.gameObject.SetActive(false);
        }

        public void Deselect()
        {
            selectedBackground.gameObject.SetActive(false);
            deselectedBackground.gameObject.SetActive(true);
        }

        public void Disable()
        {
            clickEnabled = false;
        }
    
        public void Enable()
        {
            clickEnabled = true;
        }
    
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (clickEnabled && RadioButtonSelected != null)
            {
                RadioButtonSelected(this);
            }
        }
    }
}
