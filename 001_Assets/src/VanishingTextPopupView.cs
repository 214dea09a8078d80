/*
 * Floats a short text popup upward and fades it out before destroying it. Init sets the text
 * either directly or through a locale id with one parameter. Each frame the popup rises by
 * speedFactor per second. Once frameFadeDelay frames have passed, the text and optional glow lose
 * fadeFactor alpha per second until the alpha reaches zero.
 */
using Pellabex.Parzival;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VanishingTextPopupView : BaseUIView
{
    [SerializeField]
    private float fadeFactor;
    [SerializeField]
    private float speedFactor;
    [SerializeField]
    private int frameFadeDelay;
    [SerializeField]
    private TMP_Text textContent;
    [SerializeField]
    private Image textGlow;

    private const float startAlpha = 1.0f;
    private const int startFrame = 0;

    private float alpha;
    private int currentFrame;

    public void Init(string content)
    {
        textContent.text = content;
    }

    public void Init(string locale, string localeParam)
    {
        object[] objArray = new object[] { localeParam };
        textContent.ApplyLocale(locale, objArray);
    }

    private void Start()
    {
        alpha = startAlpha;
        currentFrame = startFrame;
    }

    private void Update()
    {
        UpdatePosition();
        // Movement continues during the delay; only the fade waits for the frame count.
        if (currentFrame >= frameFadeDelay)
        {
            UpdateAlpha();
        }
        else
        {
            currentFrame = currentFrame + 1;
        }
    }

    private void UpdatePosition()
    {
        Vector2 pos = rectTransform.anchoredPosition;
        rectTransform.anchoredPosition = new Vector2(pos.x, pos.y + speedFactor * Time.deltaTime);
    }

    private void UpdateAlpha()
    {
        // The fade is time-based: with fadeFactor 2, alpha goes from 1 to 0 in half a second, and
        // at 0 or below the popup destroys itself.
        alpha -= fadeFactor * Time.deltaTime;
        textContent.color = new Color(textContent.color.r, textContent.color.g, textContent.color.b, alpha);
        if (textGlow)
        {
            textGlow.color = new Color(textGlow.color.r, textGlow.color.g, textGlow.color.b, alpha);
        }

        if (alpha <= 0)
        {
            OnComplete();
        }
    }

    private void OnComplete()
    {
        this.SafeDestroy();
    }
}
