/*
 * Squashes its object when a button is clicked. A subclass records the resting scale with Init and
 * hands over a button with SetGumButton; that button's click runs a two-leg ping-pong tween down
 * to pressedScale and back. The running tween is held in pressTween. Each click destroys the
 * previous tween and restores the resting scale before starting again, and the completion handler
 * clears the tween and scale once more, so the object always ends at the recorded scale.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the "gum" widgets: a pressable element that squashes and springs back when its button is clicked.
/// Subclasses call Init once, then SetGumButton with the button that drives the squash.
/// </summary>
public class GumPressable : MonoBehaviour
{
    [SerializeField] private float pressedScale = 0.9f;
    [SerializeField] private float pressDuration = 0.08f;

    private Button gumButton;
    private GoTween pressTween;
    private Vector3 initialScale = Vector3.one;
    private bool initialised;

    protected virtual void Init()
    {
        initialScale = transform.localScale;
        initialised = true;
    }

    /// <summary>
    /// Moves the click listener from the previous button to the new one, so only one button drives
    /// the squash at a time. Passing null just detaches the old button.
    /// </summary>
    protected void SetGumButton(Button button)
    {
        if (gumButton != null)
        {
            gumButton.onClick.RemoveListener(GumButtonOnClick);
        }

        gumButton = button;

        if (gumButton != null)
        {
            gumButton.onClick.AddListener(GumButtonOnClick);
        }
    }

    public void ClearTween()
    {
        if (pressTween == null)
        {
            return;
        }

        pressTween.destroy();
        pressTween = null;
    }

    public void ResetScale()
    {
        if (!initialised)
        {
            return;
        }

        transform.localScale = initialScale;
    }

    private void GumButtonOnClick()
    {
        // Does nothing before Init has recorded a resting scale, or while the button is not
        // interactable.
        if (!initialised || !gumButton.interactable)
        {
            return;
        }

        ClearTween();
        ResetScale();

        pressTween = Go.to(transform, pressDuration, new GoTweenConfig()
            .scale(initialScale * pressedScale)
            .setEaseType(GoEaseType.QuadOut)
            .setIterations(2, GoLoopType.PingPong));
        pressTween.setOnCompleteHandler(PressTweenOnComplete);
    }

    private void PressTweenOnComplete(AbstractGoTween tween)
    {
        ClearTween();
        ResetScale();
    }
}
