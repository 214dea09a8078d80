/*
 * Sizes a UI Button's RectTransform to whole, even pixel dimensions when it starts. Start runs
 * Init, which sets up the inherited pressable behaviour and caches the Button, its RectTransform
 * and its image. It then switches off the Button's built-in transition. Unless
 * overridePixelPerfect is ticked, Init runs three sizing steps in order: grow to at least the
 * sprite's texture size, round odd sides up to even, then floor the local position. Disabling or
 * destroying the component calls the inherited ClearTween and ResetScale.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[DisallowMultipleComponent]
public class GumButton : GumPressable
{
    private enum ButtonOffset
    {
        left = 5,
        top = -1, 
        right =  -5,
        bottom = 5
    }

    Button button;
    RectTransform buttonTransform;
    Image buttonImage;
    RectTransform textTransform;
    /// <summary>
    /// When ticked, Init leaves size and position as authored; MakePixelPerfect can still be called
    /// directly.
    /// </summary>
    [SerializeField] private bool overridePixelPerfect = false;
    
    GoTweenChain sizeTweenChain;

    void Start()
    {
        Init();
    }

    protected override void Init()
    {
        base.Init();
        button = gameObject.GetComponent<Button>();
        buttonTransform = gameObject.GetComponent<RectTransform>();
        buttonImage = button.image;
        
        // With no Selectable transition, the Button itself applies no tint or sprite swap on
        // press.
        button.transition = Selectable.Transition.None;
        
        SetGumButton(button);

        if (!overridePixelPerfect)
        {
            MakePixelPerfect();
        }
    }

    public void MakePixelPerfect()
    {
        if (buttonImage != null)
        {
            ConfigureButtonDimensions();
        }
    }

    private void ConfigureTextDimensions()
    {
        CheckAndSetTextBorderLocations();
        CheckAndSetTextOverflowWrapping();
    }

    private void ConfigureButtonDimensions()
    {
        // Minimum size runs first, so the even rounding applies to the grown size.
        CheckAndSetMinimumDimensions();
        CheckAndSetEvenPixelDimensions();
        CheckAndSetPixelTransform();
    }

    private void CheckAndSetMinimumDimensions()
    {
        var spriteRect = buttonImage.sprite.textureRect;

        // Height and width are checked separately, and the width branch reads rect.height after
        // the height branch may have changed it. Example: a 100×20 rect with a 40×60 sprite
        // becomes 100×60.
        if (buttonTransform.rect.height < spriteRect.height)
        {
            buttonTransform.sizeDelta = new Vector2(buttonTransform.rect.width, spriteRect.height);
        }

        if (buttonTransform.rect.width < spriteRect.width)
        {
            buttonTransform.sizeDelta = new Vector2(spriteRect.width, buttonTransform.rect.height);
        }
    }

    private void CheckAndSetEvenPixelDimensions()
    {
        // Example: a height of 31 gives 31 / 2 = 15.5, CeilToInt gives 16, and the new height is
        // 32. Even sizes pass untouched.
        if (buttonTransform.rect.height % 2 != 0)
        {
            var newHeight = Mathf.CeilToInt(buttonTransform.rect.height / 2) *2 ;
            buttonTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }

        if (buttonTransform.rect.width % 2 != 0)
        {
            var newWidth = Mathf.CeilToInt(buttonTransform.rect.width / 2) * 2 ;
            buttonTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
    }

    private void CheckAndSetPixelTransform()
    {
        // Flooring moves negative coordinates further down: -3.2 becomes -4, while 12.7 becomes
        // 12.
        var x = Mathf.FloorToInt(buttonTransform.localPosition.x);
        var y = Mathf.FloorToInt(buttonTransform.localPosition.y);

        buttonTransform.localPosition = new Vector2(x, y);
    }

    private void CheckAndSetTextBorderLocations()
    {
    }

    private void CheckAndSetTextOverflowWrapping()
    {
    }

    void OnDisable()
    {
        // The same pair runs on both disable and destroy.
        ClearTween();
        ResetScale();
    }

    void OnDestroy()
    {
        ClearTween();
        ResetScale();
    }
}
