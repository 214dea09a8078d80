/*
 * Shows the time left before a reward unlocks and the hard currency cost to force the unlock. The
 * view redraws every second while its GameObject is active, using a TimeManager one-second timer
 * callback. Show and Hide toggle the GameObject, so they also start and stop that timer through
 * OnEnable and OnDisable. When the remaining time reaches zero, it asks a DefaultRewardView parent
 * to refresh.
 */
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnlockingRewardView : BaseUIView
{
    #region Variables

    [SerializeField]
    private Button button;

    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private TextMeshProUGUI timeRemainingText;

    [SerializeField]
    private TextMeshProUGUI forceText;

    [SerializeField]
    private TextMeshProUGUI forceCostText;

    /// <summary>
    /// This is the locale id for the force label, while the cost text uses the
    /// "hard_currency_price" format.
    /// </summary>
    private const string ForceRewardLocaleId = "force_reward";

    private Reward reward;

    #endregion Variables

    #region Methods

    /// <summary>
    /// Stores the reward so that every later Refresh reads its current remaining time and force
    /// cost.
    /// </summary>
    public void Init(string id, BaseUIView parent, Reward reward, Sprite iconSprite)
    {
        base.Init(id, parent);

        this.reward = reward;

        iconImage.sprite = iconSprite;
        iconImage.SetNativeSize();

        LocalisationManager.ApplyLiteral(timeRemainingText, DateUtils.TimespanToFormattedString(reward.UnlockRemainingTime));

        LocalisationManager.ApplyLocaleId(forceText, ForceRewardLocaleId);

        LocalisationManager.ApplyFormattedLocaleId(forceCostText, "hard_currency_price", reward.ForceHardCurrencyCost);
    }

    /// <summary>
    /// The button stays non-interactable while the view is Busy, even after the base view is
    /// enabled.
    /// </summary>
    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);

        if (Busy)
        {
            return;
        }

        button.interactable = true;
    }

    public override void Disable(bool recursively = true)
    {
        base.Disable(recursively);

        button.interactable = false;
    }

    /// <summary>
    /// Activating the GameObject also runs OnEnable, which registers the timer and redraws the
    /// texts.
    /// </summary>
    public override void Show(bool animated = false, bool recursively = true)
    {
        base.Show(animated, recursively);

        gameObject.SetActive(true);
    }

    public override void Hide(bool animated = false, bool recursively = true)
    {
        base.Hide(animated, recursively);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called once per second. Once the remaining time is zero or negative, a DefaultRewardView
    /// parent is asked to refresh on every tick; a parent of any other type is ignored.
    /// </summary>
    private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
    {
        Refresh();

        if (reward.UnlockRemainingTime.TotalSeconds <= 0)
        {
            (Parent as DefaultRewardView)?.Refresh();
        }
    }

    public void Refresh()
    {
        LocalisationManager.ApplyLiteral(timeRemainingText, DateUtils.TimespanToFormattedString(reward.UnlockRemainingTime));

        LocalisationManager.ApplyFormattedLocaleId(forceCostText, "hard_currency_price", reward.ForceHardCurrencyCost);
    }

    /// <summary>
    /// The callback is unregistered before it is registered, so enabling the view more than once
    /// never leaves two callbacks in place.
    /// </summary>
    private void OnEnable()
    {
        TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
        TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);

        Refresh();
    }

    /// <summary>
    /// OnDisable and OnDestroy both unregister the callback, so a hidden or destroyed view stops
    /// receiving ticks.
    /// </summary>
    private void OnDisable()
    {
        TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
    }

    #endregion Methods
}
