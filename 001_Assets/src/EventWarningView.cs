/*
 * Shows an event warning banner: a top and a bottom band of repeated warning text around a middle
 * panel that carries the event's icon and localised text. Init loads the icon and texts and starts
 * a chain of tween flows, with each step launched from the previous step's completion handler. The
 * chain grows the middle panel, slides both bands in from off-screen, and then turns on per-frame
 * scrolling of the band text in Update. AnimateOut reverses this by shrinking, sliding the bands
 * off and destroying the view. The static Instance points at the most recent view until it is
 * disposed.
 */
using Pellabex.Outpost.Bootstrap;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Exposes the latest awakened view through Instance, which InternalDispose sets back to null.
/// </summary>
public class EventWarningView : BaseUIView
{
    [SerializeField] private VerticalLayoutGroup verticalLayoutGroup;
    [SerializeField] private RectTransform topTranform;
    [SerializeField] private RectTransform mainTranform;
    [SerializeField] private RectTransform bottomTranform;

    [SerializeField] private TMP_Text topText0;
    [SerializeField] private TMP_Text topText1;
    [SerializeField] private TMP_Text mainText;
    [SerializeField] private TMP_Text bottomText0;
    [SerializeField] private TMP_Text bottomText1;

    /// <summary>
    /// Each band holds two copies of the same text, and Update moves them in a loop so one follows
    /// the other.
    /// </summary>
    [SerializeField] private RectTransform topText0RectTransform;
    [SerializeField] private RectTransform topText1RectTransform;
    [SerializeField] private RectTransform bottomText0RectTransform;
    [SerializeField] private RectTransform bottomText1RectTransform;

    [SerializeField] private Image icon;

    public static EventWarningView Instance;

    /// <summary>
    /// Event set by Init; InitLocales reads its LocaleId and Init reads its Icon, so Init must
    /// receive a non-null event.
    /// </summary>
    private CMEvent cMEvent;

    private string topTextLocale;
    private string bottomTextLocale;

    /// <summary>
    /// Resting positions and height captured in Awake; the in and out tweens measure their
    /// off-screen and target values from these.
    /// </summary>
    private float initialTopTransformAnchoredPositionX;
    private float initialBottomTransformAnchoredPositionX;
    private float initialMainTransformSizeDeltaY;

    private GoTweenFlow tweenInFlow;
    private GoTweenFlow tweenOutFlow;

    /// <summary>
    /// Set only after the slide-in completes and cleared by AnimateOut; Update scrolls text only
    /// while this is true.
    /// </summary>
    private bool animateText;

    /// <summary>
    /// Scroll speed in anchored-position units per second, since Update scales it by
    /// Time.deltaTime.
    /// </summary>
    private const float TextScrollSpeed = 10f;

    /// <summary>
    /// Records the layout values before any tween changes them, so Awake has to run before Init
    /// starts the animation.
    /// </summary>
    protected override void Awake()
    {
        Instance = this;

        base.Awake();

        initialTopTransformAnchoredPositionX = topTranform.anchoredPosition.x;
        initialBottomTransformAnchoredPositionX = bottomTranform.anchoredPosition.x;

        initialMainTransformSizeDeltaY = mainTranform.sizeDelta.y;

        BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
    }

    private void BootstrapManagerOnBootstrapComplete()
    {
        BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;
    }

    public void Init(string id, BaseUIView parent, CMEvent cMEvent)
    {
        base.Init(id, parent);

        this.cMEvent = cMEvent;

        // The sprite path is built from the event's Icon value and loaded from the "initial"
        // bundle.
        icon.sprite = AssetManager.LoadFromBundleAndPath<Sprite>("initial", $"Assets/Outpost/Textures/UI/EventIcons/ui_eventicon_{cMEvent.Icon}.png");

        InitLocales();

        AnimateIn();
    }

    private void InitLocales()
    {
        topTextLocale = LocalisationManager.GetLocale("event_warning");
        // Both bands show the same localised "event_warning" string, applied as a literal to all
        // four band texts.
        bottomTextLocale = topTextLocale;

        topText0.ApplyLiteral(topTextLocale);
        topText1.ApplyLiteral(topTextLocale);
        mainText.ApplyLocaleId(cMEvent.LocaleId);
        bottomText0.ApplyLiteral(bottomTextLocale);
        bottomText1.ApplyLiteral(bottomTextLocale);
    }

    /// <summary>
    /// Top texts move left and bottom texts move right by TextScrollSpeed * deltaTime each frame.
    /// </summary>
    private void Update()
    {
        if (!animateText)
            return;

        topText0RectTransform.anchoredPosition = new Vector2(topText0RectTransform.anchoredPosition.x - TextScrollSpeed * Time.deltaTime, topText0RectTransform.anchoredPosition.y);
        topText1RectTransform.anchoredPosition = new Vector2(topText1RectTransform.anchoredPosition.x - TextScrollSpeed * Time.deltaTime, topText1RectTransform.anchoredPosition.y);
        bottomText0RectTransform.anchoredPosition = new Vector2(bottomText0RectTransform.anchoredPosition.x + TextScrollSpeed * Time.deltaTime, bottomText0RectTransform.anchoredPosition.y);
        bottomText1RectTransform.anchoredPosition = new Vector2(bottomText1RectTransform.anchoredPosition.x + TextScrollSpeed * Time.deltaTime, bottomText1RectTransform.anchoredPosition.y);

        // A top copy that has moved fully past its own width to the left is placed directly after
        // the other copy. For example, with width 200, topText0 at -201 and topText1 at -1,
        // topText0 goes to 199.
        if (topText0RectTransform.anchoredPosition.x < -topText0RectTransform.rect.width)
        {
            topText0RectTransform.anchoredPosition = new Vector2(topText1RectTransform.anchoredPosition.x + topText1RectTransform.rect.width, topText0RectTransform.anchoredPosition.y);
        }

        if (topText1RectTransform.anchoredPosition.x < -topText1RectTransform.rect.width)
        {
            topText1RectTransform.anchoredPosition = new Vector2(topText0RectTransform.anchoredPosition.x + topText0RectTransform.rect.width, topText1RectTransform.anchoredPosition.y);
        }

        // The bottom copies mirror this: one that has moved past its width to the right is placed
        // directly before the other copy.
        if (bottomText0RectTransform.anchoredPosition.x > bottomText0RectTransform.rect.width)
        {
            bottomText0RectTransform.anchoredPosition = new Vector2(bottomText1RectTransform.anchoredPosition.x - bottomText1RectTransform.rect.width, bottomText0RectTransform.anchoredPosition.y);
        }

        if (bottomText1RectTransform.anchoredPosition.x > bottomText1RectTransform.rect.width)
        {
            bottomText1RectTransform.anchoredPosition = new Vector2(bottomText0RectTransform.anchoredPosition.x - bottomText0RectTransform.rect.width, bottomText1RectTransform.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Stops any running flow first, then puts the bands one screen width off each side and
    /// collapses the middle panel to zero height.
    /// </summary>
    private void AnimateIn()
    {
        ClearTweenInFlow();
        ClearTweenOutFlow();

        topTranform.anchoredPosition = new Vector2(initialTopTransformAnchoredPositionX - Screen.width, topTranform.anchoredPosition.y);
        bottomTranform.anchoredPosition = new Vector2(initialBottomTransformAnchoredPositionX + Screen.width, bottomTranform.anchoredPosition.y);

        mainTranform.sizeDelta = new Vector2(mainTranform.sizeDelta.x, 0);

        GoTween growToSizeGoTween = Go.to(mainTranform, 0.5f, new GoTweenConfig()
            .vector2Prop("sizeDelta", new Vector2(mainTranform.sizeDelta.x, initialMainTransformSizeDeltaY))
            .setEaseType(GoEaseType.CircOut));

        tweenInFlow = new GoTweenFlow();
        // The grow tween is inserted at 0.5s, so the panel grows from 0.5s to 1s and the canvas is
        // enabled by the begin handler.
        tweenInFlow.insert(0.5f, growToSizeGoTween);
        tweenInFlow.setOnBeginHandler(OnTweenInFlowBegin);
        tweenInFlow.setOnCompleteHandler(OnGrowInComplete);
        tweenInFlow.play();
    }

    private void OnTweenInFlowBegin(AbstractGoTween tween)
    {
        EnableCanvas();
    }

    /// <summary>
    /// Second step: both bands slide back to their recorded X positions over 1s at the same time.
    /// </summary>
    private void OnGrowInComplete(AbstractGoTween tween)
    {
        ClearTweenInFlow();

        GoTween goToGoTween = Go.to(topTranform, 1f, new GoTweenConfig()
            .vector2Prop("anchoredPosition", new Vector2(initialTopTransformAnchoredPositionX, topTranform.anchoredPosition.y))
            .setEaseType(GoEaseType.CircOut));

        GoTween goToBottomGoTween = Go.to(bottomTranform, 1f, new GoTweenConfig()
            .vector2Prop("anchoredPosition", new Vector2(initialBottomTransformAnchoredPositionX, bottomTranform.anchoredPosition.y))
            .setEaseType(GoEaseType.CircOut));

        tweenInFlow = new GoTweenFlow();
        tweenInFlow.insert(0f, goToGoTween);
        tweenInFlow.insert(0f, goToBottomGoTween);
        tweenInFlow.setOnCompleteHandler(OnSlideInComplete);
        tweenInFlow.play();
    }

    /// <summary>
    /// Final in step: places the second copy of each band beside the first, top to the right and
    /// bottom to the left, and then starts the scrolling.
    /// </summary>
    private void OnSlideInComplete(AbstractGoTween tween)
    {
        ClearTweenInFlow();

        topText1RectTransform.anchoredPosition = new Vector2(topText0RectTransform.rect.width, topText1RectTransform.anchoredPosition.y);
        bottomText1RectTransform.anchoredPosition = new Vector2(-bottomText0RectTransform.rect.width, bottomText1RectTransform.anchoredPosition.y);
        animateText = true;
    }

    /// <summary>
    /// Can be called at any point of the in sequence, because it destroys both flows and stops
    /// scrolling before shrinking the panel over 0.5s.
    /// </summary>
    public void AnimateOut()
    {
        ClearTweenInFlow();
        ClearTweenOutFlow();

        animateText = false;

        verticalLayoutGroup.enabled = true;

        GoTween growToSizeGoTween = Go.to(mainTranform, 0.5f, new GoTweenConfig()
            .vector2Prop("sizeDelta", new Vector2(mainTranform.sizeDelta.x, 0f))
            .setEaseType(GoEaseType.CircOut));

        tweenOutFlow = new GoTweenFlow();
        tweenOutFlow.insert(0f, growToSizeGoTween);
        tweenOutFlow.setOnCompleteHandler(OnShrinkOutComplete);
        tweenOutFlow.play();
    }

    /// <summary>
    /// After the shrink, resets the first text copies to x 0 and hides the second copies, then
    /// slides the bands off-screen over 1s.
    /// </summary>
    private void OnShrinkOutComplete(AbstractGoTween tween)
    {
        ClearTweenOutFlow();

        topText0RectTransform.anchoredPosition = new Vector2(0, topText1RectTransform.anchoredPosition.y);
        topText1RectTransform.gameObject.SetActive(false);
        bottomText0RectTransform.anchoredPosition = new Vector2(0, bottomText0RectTransform.anchoredPosition.y);
        bottomText1RectTransform.gameObject.SetActive(false);

        GoTween goToGoTween = Go.to(topTranform, 1f, new GoTweenConfig()
            .vector2Prop("anchoredPosition", new Vector2(initialTopTransformAnchoredPositionX - Screen.width, topTranform.anchoredPosition.y))
            .setEaseType(GoEaseType.CircOut));

        GoTween goToBottomGoTween = Go.to(bottomTranform, 1f, new GoTweenConfig()
            .vector2Prop("anchoredPosition", new Vector2(initialBottomTransformAnchoredPositionX + Screen.width, bottomTranform.anchoredPosition.y))
            .setEaseType(GoEaseType.CircOut));

        tweenOutFlow = new GoTweenFlow();
        tweenOutFlow.insert(0f, goToGoTween);
        tweenOutFlow.insert(0f, goToBottomGoTween);
        tweenOutFlow.setOnCompleteHandler(OnSlideOutComplete);
        tweenOutFlow.play();
    }

    /// <summary>
    /// The last out step destroys the view, which ends the out chain.
    /// </summary>
    private void OnSlideOutComplete(AbstractGoTween tween)
    {
        ClearTweenOutFlow();

        this.SafeDestroy();
    }

    private void ClearTweenInFlow()
    {
        if (tweenInFlow != null)
        {
            tweenInFlow.destroy();
            tweenInFlow = null;
        }
    }

    private void ClearTweenOutFlow()
    {
        if (tweenOutFlow != null)
        {
            tweenOutFlow.destroy();
            tweenOutFlow = null;
        }
    }

    /// <summary>
    /// Clears Instance and the bootstrap subscription and destroys any flow still running, so no
    /// completion handler fires after disposal.
    /// </summary>
    public override void InternalDispose()
    {
        Instance = null;

        BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;

        base.InternalDispose();

        ClearTweenInFlow();
        ClearTweenOutFlow();
    }
}
