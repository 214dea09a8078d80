/*
 * Shows a reward tile with an icon and a localised open label, and keeps the Reward it was
 * initialised with. Its button follows the view's enabled state, and Show and Hide also switch the
 * whole GameObject on or off.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Outpost.Model;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class CompleteRewardView : BaseUIView
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private TextMeshProUGUI openText;

    private const string OpenRewardLocaleId = "open_reward";

    private Reward reward;

    /// <summary>
    /// Stores the reward and sets the icon to the sprite's native pixel size, so the image's rect
    /// follows whatever sprite the caller passes.
    /// </summary>
    public void Init(string id, BaseUIView parent, Reward reward, Sprite iconSprite)
    {
        base.Init(id, parent);

        this.reward = reward;
        iconImage.sprite = iconSprite;
        iconImage.SetNativeSize();

        LocalisationManager.ApplyLocaleId(openText, OpenRewardLocaleId);
    }

    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);

        // While Busy, the button keeps its earlier state even though the base view has been
        // enabled.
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

    public override void Show(bool animated = false, bool recursively = true)
    {
        base.Show(animated, recursively);
        // The GameObject is switched after the base call in both Show and Hide.
        gameObject.SetActive(true);
    }

    public override void Hide(bool animated = false, bool recursively = true)
    {
        base.Hide(animated, recursively);
        gameObject.SetActive(false);
    }
}
