using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fill bar (an Image filled by fillAmount) that moves to a new fill with a tween and gives a small bounce.
/// </summary>
public class GumSlider : MonoBehaviour
{
    [SerializeField] private Image fillImage;
    [SerializeField] private float fillDuration = 0.3f;
    [SerializeField] private GoEaseType fillEaseType = GoEaseType.QuadOut;
    [SerializeField] private float bounceScale = 1.1f;
    [SerializeField] private float bounceDuration = 0.1f;

    private GoTween fillTween;
    private GoTween bounceTween;
    private Vector3 initialScale = Vector3.one;
    private float fill;

    /// <summary>
    /// The shown fill, 0 to 1 (also the property the fill tween drives).
    /// </summary>
    public float Fill
    {
        // The fill tween sets this property by its name "Fill", so renaming it breaks the tween's
        // "Fill" lookup.
        get { return fill; }
        set
        {
            fill = value;
            if (fillImage != null)
            {
                fillImage.fillAmount = value;
            }
        }
    }

    private void Awake()
    {
        if (fillImage == null)
        {
            // Falls back to an Image on the same object. If there is none, Fill only stores the
            // value.
            fillImage = GetComponent<Image>();
        }

        initialScale = transform.localScale;
        fill = fillImage != null ? fillImage.fillAmount : 0f;
    }

    /// <summary>
    /// Sets the fill (clamped to 0..1), tweened when animated; bounce gives the bar a short scale punch.
    /// </summary>
    public void SetFill(float targetFill, bool animated = true, bool bounce = true)
    {
        targetFill = Mathf.Clamp01(targetFill);

        // ClearTween also resets the scale, so repeated calls don't stack bounces on top of each
        // other.
        ClearTween();

        if (animated)
        {
            fillTween = Go.to(this, fillDuration, new GoTweenConfig()
                .floatProp("Fill", targetFill)
                .setEaseType(fillEaseType));
        }
        else
        {
            Fill = targetFill;
        }

        if (bounce)
        {
            // Two PingPong iterations go to 1.1 of the rest scale and back, taking 0.2 s at the
            // default bounceDuration.
            bounceTween = Go.to(transform, bounceDuration, new GoTweenConfig()
                .scale(initialScale * bounceScale)
                .setIterations(2, GoLoopType.PingPong));
        }
    }

    /// <summary>
    /// Stops the fill and bounce tweens where they are and puts the scale back.
    /// </summary>
    public void ClearTween()
    {
        if (fillTween != null)
        {
            fillTween.destroy();
            fillTween = null;
        }

        if (bounceTween != null)
        {
            bounceTween.destroy();
            bounceTween = null;
            // The scale is reset only when a bounce was interrupted. A stopped fill keeps its
            // current value.
            transform.localScale = initialScale;
        }
    }

    private void OnDestroy()
    {
        ClearTween();
    }
}
