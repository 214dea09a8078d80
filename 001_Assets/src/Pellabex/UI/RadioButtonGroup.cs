/*
 * Keeps one selected button among the IRadioButton components on this object's direct children.
 * UpdateButtons runs on Awake and may be called again; it unhooks the old list, rebuilds it in
 * child order and subscribes to each button's selection event. A click or SetActiveButton goes to
 * OnRadioButtonSelected, which records the choice, selects that button, deselects the rest and
 * reports its index through RadioButtonGroupChanged. The index-based methods act on the button at
 * that position in the list.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.UI
{
    public delegate void RadioButtonGroupChangedEventHandler(int index);

    public class RadioButtonGroup : MonoBehaviour
    {
        private List<IRadioButton> radioButtons;
        private IRadioButton selectedButton;

        public event RadioButtonGroupChangedEventHandler RadioButtonGroupChanged;

        private void Awake()
        {
            UpdateButtons();
        }

        private void OnRadioButtonSelected(IRadioButton source)
        {
            // Choosing the button that is already selected changes nothing and raises no event.
            if (selectedButton == source) { return; }

            selectedButton = source;

            foreach (IRadioButton rb in radioButtons)
            {
                if (rb == source)
                {
                    rb.Select();
                }
                else
                {
                    rb.Deselect();
                }
            }

            if (RadioButtonGroupChanged != null)
            {
                // IndexOf returns the position in child order, which is the same index the methods
                // below take.
                RadioButtonGroupChanged(radioButtons.IndexOf(source));
            }
        }

        /// <summary>
        /// An index outside the list makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public void SetActiveButton(int index)
        {
            OnRadioButtonSelected(radioButtons[index]);
        }
    
        public void DisableIndex(int index)
        {
            radioButtons[index].Disable();
        }
    
        public void EnableIndex(int index)
        {
            radioButtons[index].Enable();
        }
    
        public void HideIndex(int index)
        {
            radioButtons[index].Hide();
        }
    
        public void ShowIndex(int index)
        {
            radioButtons[index].Show();
        }

        public void DisableAll()
        {
            foreach (IRadioButton rb in radioButtons)
            {
                rb.Disable();
            }
        }
    
        public void EnableAll()
        {
            foreach (IRadioButton rb in radioButtons)
            {
                rb.Enable();
            }
        }

        public void UpdateButtons()
        {
            if (radioButtons != null)
            {
                foreach (IRadioButton rb in radioButtons)
                {
                    // Unsubscribing before rebuilding stops a button that is still present from
                    // being subscribed twice, which would run the handler twice per click.
                    rb.RadioButtonSelected -= OnRadioButtonSelected;
                }
            }

            radioButtons = new List<IRadioButton>();

            foreach (Transform child in transform)
            {
                IRadioButton rb = child.GetComponent<IRadioButton>();
                if (rb != null)
                {
                    rb.RadioButtonSelected += OnRadioButtonSelected;
                    radioButtons.Add(rb);
                }
            }

            // Button 0 is only shown as selected: selectedButton stays unset and no event is
            // raised, so a later click on button 0 still runs the full selection and reports index
            // 0.
            if (radioButtons.Count > 0)
            {
                radioButtons[0].Select();
            }
        }
    }
}
