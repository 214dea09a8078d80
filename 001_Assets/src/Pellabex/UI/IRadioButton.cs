namespace Pellabex.UI
{
    /// <summary>
    /// source is the button that got selected, so a group can deselect the others.
    /// </summary>
    public delegate void RadioButtonSelectedEventHandler(IRadioButton source);

    /// <summary>
    /// A button of a RadioButtonGroup: the group selects one and deselects the others when one raises
    /// RadioButtonSelected.
    /// </summary>
    public interface IRadioButton
    {
        event RadioButtonSelectedEventHandler RadioButtonSelected;

        void Select();

        void Deselect();

        void Enable();

        void Disable();

        void Show();

        void Hide();
    }
}
