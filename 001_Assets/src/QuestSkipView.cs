/*
 * Pop-up offering to skip a quest timer. It shows localised text, the skip currency cost and the
 * remaining skip time, and enables the skip button only when the cost is affordable. Each button
 * raises its event and then destroys the pop-up. Init shows a foreground disable overlay, and
 * OnDestroy hides it again and removes every event subscriber.
 */
using System;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Outpost.Model;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class QuestSkipView : BaseUIView
{
    public delegate void CloseClickEventHandler();
    public delegate void SkipClickEventHandler();

    public event CloseClickEventHandler CloseClick;
    public event SkipClickEventHandler SkipClick;
    
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button skipButton;

    [SerializeField]
    private TextMeshProUGUI questTitleText;
    
    [SerializeField]
    private TextMeshProUGUI skipInfoText;
    
    [SerializeField]
    private TextMeshProUGUI skipNowText;
    
    [SerializeField]
    private TextMeshProUGUI skipCostText;
    
    [SerializeField]
    private TextMeshProUGUI timeRemainingLabelText;

    [SerializeField]
    private TextMeshProUGUI timeRemainingText;
    
    [SerializeField]
    private TMP_ColorGradient affordableGradient;

    /// <summary>
    /// Affordability passed to Init; Enable reads it to restore the skip button.
    /// </summary>
    private bool affordable;

    public void Init(string id, BaseUIView parent, bool affordableCost, Quest quest)
    {
        affordable = affordableCost;
        base.Init(id, parent);
        
        LocalisationManager.ApplyLocaleId(skipInfoText, "quest_skip_info");
        LocalisationManager.ApplyLocaleId(skipNowText, "quest_skip_now");
        LocalisationManager.ApplyFormattedLocaleId(skipCostText, "quest_skip_cost", quest.ForceSkipCurrencyCost);
        LocalisationManager.ApplyLocaleId(timeRemainingLabelText, "quest_skip_time_remaining_label");
        
        // Remaining seconds are rounded up, e.g. 12.3 seconds are shown as 13.
        timeRemainingText.SetText(DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float)quest.SkipRemainingTime.TotalSeconds))));
        
        if (affordableCost)
        {
            // The gradient is applied only when affordable; otherwise the cost text keeps its
            // default look.
            skipCostText.colorGradientPreset = affordableGradient;
            skipButton.interactable = true;
        }
        else
        {
            skipButton.interactable = false;
        }

        UIManager.ShowDisableOverlay(UILayer.Foreground);
    }

    public override void Disable(bool recursively = true)
    {
        base.Disable(recursively);

        // Both buttons are turned off; Enable turns close back on and sets skip from affordable.
        closeButton.interactable = false;
        skipButton.interactable = false;
    }

    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);

        closeButton.interactable = true;
        skipButton.interactable = affordable;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        UIManager.HideDisableOverlay();
        UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
        UIManager.HideDisableOverlay();
        // Removes every handler from both events, so subscribers are neither invoked nor
        // referenced by the destroyed pop-up.
        if (SkipClick != null)
        {
            foreach (var action in SkipClick.GetInvocationList())
            {
                SkipClick -= (SkipClickEventHandler) action;
            }
        }

        if (CloseClick != null)
        {
            foreach (var action in CloseClick.GetInvocationList())
            {
                CloseClick -= (CloseClickEventHandler) action;
            }
        }
    }

    [UsedImplicitly]
    public void SkipButtonClick()
    {
        // Clicks while not Active are ignored; otherwise the event is raised before the pop-up
        // destroys itself, so handlers run while it still exists.
        if (!Active)
        {
            return;
        }

        if (SkipClick != null)
        {
            SkipClick.Invoke();
        }
        
        this.SafeDestroy();
    }

    [UsedImplicitly]
    public void CloseButtonClick()
    {
        if (!Active)
        {
            return;
        }

        if (CloseClick != null)
        {
            CloseClick.Invoke();
        }
        
        this.SafeDestroy();
    }

    protected override bool OnAndroidBackButton()
    {
        // Back closes only when the view is not disposed and the close button is interactable, the
        // same rule as a tap; the method returns false in every case.
        if (!Disposed)
        {
            if (closeButton != null && closeButton.interactable)
            {
                CloseButtonClick();    
            }
        }
        
        return false;
    }
}
