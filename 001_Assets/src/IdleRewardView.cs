/*
 * Renders the idle face of a reward: its icon, a locked label, an arena label formatted with the
 * number 1, and the full unlock duration. Enable and Disable also toggle the button. Show and Hide
 * activate or deactivate the GameObject, so the parent's state switch really removes the hidden
 * face.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IdleRewardView : BaseUIView
{
    [SerializeField] private Button button;
    [SerializeField] private Image iconImage;
    [SerializeField] private TextMeshProUGUI lockedText;
    [SerializeField] private TextMeshProUGUI arenaText;
    [SerializeField] private TextMeshProUGUI timeText;

    private const string LockedRewardLocaleId = "locked_reward";
    private const string NumberedArenaLocaleId = "numbered_arena";

    private Reward reward;


    public void Init(string id, BaseUIView parent, Reward reward, Sprite iconSprite)
    {
        Init(id, parent);
        this.reward = reward;

        iconImage.sprite = iconSprite;
        // Resizes the image to the sprite's pixel size, so layout follows the chosen asset.
        iconImage.SetNativeSize();
        LocalisationManager.ApplyLocaleId(lockedText, LockedRewardLocaleId);
        LocalisationManager.ApplyFormattedLocaleId(arenaText, NumberedArenaLocaleId, 1);
        // UnlockTime is read as seconds; for example, 3600 is formatted as one hour.
        LocalisationManager.ApplyLiteral(timeText, DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(reward.UnlockTime)));
    }

    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);

        // Stays non-interactive while busy, even when the view itself is enabled.
        if (Busy) return;

        button.interactable = true;
    }

    public override void Disable(bool recursively = true)
    {
        base.Disable(recursively);

        button.interactable = false;
    }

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
}
