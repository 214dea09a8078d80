/*
 * Shows a popup for one mercenary: its level, name, medals, a rendered model, health and stat rows
 * for its normal and special weapon, plus a button to spend soft currency on an upgrade. Init
 * stores the mercenary and calls Refresh. Refresh rebuilds every visual, destroying and recreating
 * the render-texture model and the stat row views. UpgradeButtonClick leads to Upgrade, which
 * either sends a retriable "mercenary/upgrade" request or, when funds fall short, opens a popup
 * that can lead to the shop panel. A successful response updates AppUser, raises the mercenary's
 * level, refreshes with the upgrade animation and dispatches events; the foreground disable
 * overlay shown in Init is re-shown while the extra popup is open and hidden in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MercenaryInfoPopupView : BaseUIView
{
    /// <summary>
    /// Event names passed to EventManager.Dispatch: the mercenary event carries the
    /// MercenaryUpgradeResponse, and the user event carries the new user level as a string.
    /// </summary>
    public const string EventUpgradeMercenary = "MercenaryInfoPopupView.UpgradeMercenary";
    public const string EventUpgradeUser = "MercenaryInfoPopupView.UpgradeUser";

    [SerializeField]
    private Button closeButton = null;
    [SerializeField]
    private TMP_Text levelText = null;
    [SerializeField]
    private TMP_Text nameText = null;
    [SerializeField]
    private TMP_Text medalText = null;
    [SerializeField]
    private RawImage mercenaryImage = null;
    [SerializeField]
    private TMP_Text weaponNameLabelText = null;
    [SerializeField]
    private TMP_Text specialWeaponNameLabelText = null;
    [SerializeField]
    private TMP_Text weaponNameText = null;
    [SerializeField]
    private TMP_Text specialWeaponNameText = null;
    [SerializeField]
    private TMP_Text healthText = null;
    [SerializeField]
    private Button upgradeButton = null;
    [SerializeField]
    private Button notUpgradableButton = null;
    [SerializeField]
    private TMP_Text upgradeButtonLabelText = null;
    [SerializeField]
    private TMP_Text notUpgradableButtonLabelText = null;
    [SerializeField]
    private GameObject weaponStatListItemPrefabGameObject = null;
    [SerializeField]
    private GameObject specialWeaponStatListItemPrefabGameObject = null;
    [SerializeField]
    private Transform weaponStatListItemContainerTransform = null;
    [SerializeField]
    private Transform specialWeaponStatListItemContainerTransform = null;
    [SerializeField]
    private GameObject lockedLabelContainer = null;
    [SerializeField]
    private TMP_Text lockedLabelText = null;
    [SerializeField]
    private GameObject medalContainer = null;

    [SerializeField]
    private Sprite weaponDamageStatSprite = null;
    [SerializeField]
    private Sprite weaponReloadDurationStatSprite = null;
    [SerializeField]
    private Sprite weaponProjectileCountStatSprite = null;
    [SerializeField]
    private Sprite weaponRangeStatSprite = null;
    [SerializeField]
    private Sprite specialWeaponDamageStatSprite = null;
    [SerializeField]
    private Sprite specialWeaponReloadDurationStatSprite = null;
    [SerializeField]
    private Sprite specialWeaponProjectileCountStatSprite = null;
    [SerializeField]
    private Sprite specialWeaponRangeStatSprite = null;

    private GameObject userUpgradePopupGameObject = null;
    /// <summary>
    /// Draws the mercenary model into mercenaryImage; it is replaced on every Refresh and destroyed
    /// in OnDestroy.
    /// </summary>
    private RenderTextureRenderer renderTextureRenderer = null;
    /// <summary>
    /// Stat rows made by the last Refresh, kept so the next Refresh can unregister and destroy them
    /// before building new ones; without this, rows would pile up after each upgrade.
    /// </summary>
    private readonly List<StatListItemView> statListItemViews = new List<StatListItemView>();

    public UserMercenary UserMercenary { get; private set; }

    /// <summary>
    /// Sets UserMercenary before Refresh, because Refresh reads it throughout; the overlay shown
    /// here is hidden again in OnDestroy.
    /// </summary>
    public void Init(string id, BaseUIView parent, UserMercenary userMercenary)
    {
        base.Init(id, parent);

        UserMercenary = userMercenary;

        Refresh(false);
        UIManager.ShowDisableOverlay(UILayer.Foreground);
    }

	/// <summary>
	/// Besides the base behaviour, only the close and upgrade buttons change interactability;
	/// notUpgradableButton is left as it is.
	/// </summary>
	public override void Enable(bool recursively = true)
	{
	    base.Enable(recursively);

	    closeButton.interactable = true;
	    upgradeButton.interactable = true;
	}

	public override void Disable(bool recursively = true)
	{
	    base.Disable(recursively);

	    closeButton.interactable = false;
	    upgradeButton.interactable = false;
	}

    /// <summary>
    /// Builds the whole view from UserMercenary; upgrade is false from Init and true after a
    /// successful upgrade, when the new renderer plays the upgrade animation.
    /// </summary>
    private void Refresh(bool upgrade)
    {
        CMClass mercenaryClass = UserMercenary.CmClass;
        CMWeapon weaponClass = UserMercenary.CmClass.Weapon;
        CMWeapon specialWeaponClass = UserMercenary.CmClass.SpecialWeapon;

        levelText.ApplyFormattedLocaleId("mercenary_result_level_text", UserMercenary.Level);
        nameText.ApplyLocaleId(mercenaryClass.NameLocaleId);
        medalText.ApplyLiteral(UserMercenary.Medals.ToString());

        lockedLabelText.ApplyLocaleId("locked_reward");

        // Defaults assume the class is owned: medals shown, lock hidden, and the not-upgradable
        // button shown only when IsUpgradable is false.
        lockedLabelContainer.SetActive(false);
        medalContainer.SetActive(true);
        notUpgradableButton.gameObject.SetActive(!UserMercenary.IsUpgradable);

        // check for reward not received yet
        if (!AppUser.Instance.MercenaryClassMap.ContainsKey(UserMercenary.CmClass.Id))
        {
            // A class missing from MercenaryClassMap is shown as locked, with medals and the
            // not-upgradable button hidden; the upgrade button is still set further down from
            // IsUpgradable alone.
            lockedLabelContainer.SetActive(true);
            medalContainer.SetActive(false);
            notUpgradableButton.gameObject.SetActive(false);
        }

        // The second check uses Unity's overridden Equals, which reports an already destroyed
        // object as equal to null, so a GameObject the engine has already destroyed is not
        // destroyed a second time.
        if (renderTextureRenderer != null && !renderTextureRenderer.gameObject.Equals(null))
        {
            Destroy(renderTextureRenderer.gameObject);
        }
        // Forces a layout pass so the rect read next has its final size; the render texture size
        // is that rect rounded up, e.g. 240.3 by 180 gives 241 by 180.
        Canvas.ForceUpdateCanvases();
        Rect cachedRect = mercenaryImage.rectTransform.rect;
        renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(UserMercenary.CmClass, mercenaryImage, Mathf.CeilToInt(cachedRect.width), Mathf.CeilToInt(cachedRect.height), 150f, true);
        if (upgrade)
        {
            renderTextureRenderer.TriggerMercenaryUpgradeAnimation();
        }

        nameText.ApplyLocaleId(UserMercenary.CmClass.NameLocaleId);
        weaponNameLabelText.ApplyLocaleId("weapon");
        specialWeaponNameLabelText.ApplyLocaleId("special_weapon");
        weaponNameText.ApplyLocaleId(weaponClass.NameLocaleId);
        specialWeaponNameText.ApplyLocaleId(specialWeaponClass.NameLocaleId);
        healthText.ApplyLiteral(UserMercenary.CmClass.Energy.ToString());

        upgradeButton.gameObject.SetActive(UserMercenary.IsUpgradable);
        upgradeButtonLabelText.ApplyFormattedLocaleId("mercenary_upgrade_button", UserMercenary.UpgradeSoftCurrencyCost);
        notUpgradableButtonLabelText.ApplyLocaleId("mercenary_not_upgradable_button");

        // Old rows are removed from this view's children and destroyed before the list is cleared;
        // AddStatListItemView then registers the new ones.
        foreach (StatListItemView statListItemView in statListItemViews)
        {
            RemoveChildrenUIView(statListItemView);
            Destroy(statListItemView.gameObject);
        }
        statListItemViews.Clear();

        // weapon
        AddStatListItemView(false
                            , weaponDamageStatSprite
                            , "weapon_stat_damage"
                            , mercenaryClass.DamageEffect.OriginalDamage
                            , 0
        );
        // Every row in this method passes 0 as the increment.
        AddStatListItemView(false
            , weaponReloadDurationStatSprite
            , "weapon_stat_reload_duration"
            , weaponClass.ReloadDuration
            , 0
        );
        AddStatListItemView(false
            , weaponProjectileCountStatSprite
            , "weapon_stat_projectile_count"
            , weaponClass.Projectiles
            , 0
        );
        // Range comes from the projectile when the weapon has one and from the melee range
        // otherwise; the special weapon's range row below follows the same rule.
        AddStatListItemView(false
            , weaponRangeStatSprite
            , "weapon_stat_range"
            , weaponClass.HasProjectile ? weaponClass.Projectile.Range : weaponClass.MeleeRange
            , 0
        );

        // special weapon
        AddStatListItemView(true
            , specialWeaponDamageStatSprite
            , "weapon_stat_damage"
            , mercenaryClass.SpecialDamageEffect.Damage
            , 0
        );
        // Special rows go into the special container; their damage is read from
        // SpecialDamageEffect.Damage, while the normal damage row reads
        // DamageEffect.OriginalDamage.
        AddStatListItemView(true
            , specialWeaponReloadDurationStatSprite
            , "weapon_stat_special_reload_duration"
            , specialWeaponClass.ReloadDuration
            , 0
        );
        AddStatListItemView(true
            , specialWeaponProjectileCountStatSprite
            , "weapon_stat_projectile_count"
            , specialWeaponClass.Projectiles
            , 0
        );
        AddStatListItemView(true
            , specialWeaponRangeStatSprite
            , "weapon_stat_range"
            , specialWeaponClass.HasProjectile ? specialWeaponClass.Projectile.Range : specialWeaponClass.MeleeRange
            , 0
        );
    }

    /// <summary>
    /// Instantiates the prefab chosen by special under the matching container and initialises the
    /// new item with its own GameObject name as id. It registers the item as a child view and in
    /// statListItemViews, so the next Refresh can remove it.
    /// </summary>
    private void AddStatListItemView(bool special
                                    , Sprite sprite
                                    , string categoryLocaleId
                                    , float value
                                    , float increment)
    {
        StatListItemView item = UnityObjectUtils.InstantiateGameObjectWithComponent<StatListItemView>(
            special ? specialWeaponStatListItemPrefabGameObject : weaponStatListItemPrefabGameObject,
            StatListItemView.NameStatic,
            special ? specialWeaponStatListItemContainerTransform : weaponStatListItemContainerTransform
        );
        item.Init(item.gameObject.name, this, sprite, categoryLocaleId, value, increment);

        AddChildrenUIView(item);
        statListItemViews.Add(item);
    }

    /// <summary>
    /// A balance equal to the cost counts as enough, e.g. 500 soft currency against a cost of 500
    /// sends the request. StartBusy here is matched by StopBusy in both the completion and the
    /// error handler.
    /// </summary>
    private void Upgrade()
    {
        if (AppUser.Instance.SoftCurrency >= UserMercenary.UpgradeSoftCurrencyCost)
        {
            StartBusy();
            OutpostWebServiceManager.RetriableRequest("mercenary/upgrade"
                , new MercenaryUpgradeRequest(UserMercenary.Id)
                , OnMercenaryUpgradeComplete
                , OnMercenaryUpgradeError
            );
        }
        else
        {
            // insufficient funds for upgrade, show shop popup
            Locale[] options = ConfigManager.Config.ShopEnabled
                                        ? new[] {"option_cancel".ToLocale(), "option_accept".ToLocale()}
                                        : new[] {"option_accept".ToLocale()};
            // Option order matters: OpenShopPopupViewOnOptionSelected acts only on index 1, which
            // is accept when the shop is enabled.
            string body = ConfigManager.Config.ShopEnabled ? "unaffordable_mercenary_upgrade_popup_body" : "unaffordable_mercenary_upgrade_ns_popup_body";

            PopupView popupView = UIManager.ShowPopup(
                "upgrade_mercenary_popup_title".ToLocale(),
                new Locale(body, UserMercenary.UpgradeSoftCurrencyCost),
                options
            );

            // While the shop popup is open the overlay is re-shown with 3 as its second argument;
            // both popup handlers set it back with 2.
            UIManager.HideDisableOverlay();
            UIManager.ShowDisableOverlay(UILayer.Foreground, 3);

            // Each handler removes both subscriptions, so whichever of Closed or OptionSelected
            // fires first leaves nothing attached to the popup.
            popupView.Closed += OpenShopPopupViewClosed;
            popupView.OptionSelected += OpenShopPopupViewOnOptionSelected;
        }
    }

    private void OpenShopPopupViewClosed(PopupView source)
    {
        UIManager.HideDisableOverlay();
        UIManager.ShowDisableOverlay(UILayer.Foreground, 2);

        source.Closed -= OpenShopPopupViewClosed;
        source.OptionSelected -= OpenShopPopupViewOnOptionSelected;
    }

    private void OpenShopPopupViewOnOptionSelected(PopupView source, uint optionIndex)
    {
        UIManager.HideDisableOverlay();
        UIManager.ShowDisableOverlay(UILayer.Foreground, 2);

        source.Closed -= OpenShopPopupViewClosed;
        source.OptionSelected -= OpenShopPopupViewOnOptionSelected;

        // Any other index just leaves the popup closed; index 1 destroys this view and opens the
        // shop panel only when the shop is enabled.
        if (optionIndex != 1)
        {
            return;
        }

        this.SafeDestroy();
        if (ConfigManager.Config.ShopEnabled)
            OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
    }

    /// <summary>
    /// Applies the user update first and dispatches the user-upgrade event when UpdateLevel is set.
    /// It then raises the level of the matching AppUser mercenary, found by class id. Refresh(true)
    /// runs after that update so the view reads the new state, and the mercenary event carries the
    /// whole response. Data that is not a MercenaryUpgradeResponse is only logged.
    /// </summary>
    private void OnMercenaryUpgradeComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
    {
        StopBusy();

        MercenaryUpgradeResponse mercenaryUpgradeResponse = data as MercenaryUpgradeResponse;
        if (mercenaryUpgradeResponse != null)
        {
            AppUser appUser = AppUser.Instance;

            appUser.ProcessUserUpdateData(mercenaryUpgradeResponse.UserUpdateData, true);
            if (mercenaryUpgradeResponse.UserUpdateData.UpdateLevel)
            {
                OnUserUpgrade(mercenaryUpgradeResponse.UserUpdateData.Level);
            }

            UserMercenary mercenary = appUser.GetMercenaryByClassId(mercenaryUpgradeResponse.Mercenary.ClassId);
            if (mercenary != null)
            {
                mercenary.IncreaseLevel(true);
            } else
            {
                Debug.LogWarning("[MercenaryInfoPopupView.OnMercenaryUpgradeError] missing mercenary with class " +
                                 mercenaryUpgradeResponse.Mercenary.ClassId);
            }

            Refresh(true);
            EventManager.Dispatch(this, EventUpgradeMercenary, mercenaryUpgradeResponse);
        }
        else
        {
            Debug.LogError("[MercenaryInfoPopupView.OnMercenaryUpgradeError] null mercenaryUpgradeResponse");
        }
    }

    /// <summary>
    /// Only clears the busy state and logs the error; the popup stays open and the user sees no
    /// message here.
    /// </summary>
    private void OnMercenaryUpgradeError(BestHTTP.HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
    {
        StopBusy();
        Debug.LogError("[MercenaryInfoPopupView.OnMercenaryUpgradeError] error " + error);
    }

    private void OnUserUpgrade(uint newLevel)
    {
        EventManager.Dispatch(this, EventUpgradeUser, newLevel.ToString());
    }

    /// <summary>
    /// Returns early when no renderer exists, so the overlay is hidden only if one was created; the
    /// field is cleared after destroying it.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (renderTextureRenderer == null)
        {
            return;
        }

        renderTextureRenderer.SafeDestroy();
        renderTextureRenderer = null; // to be safe, no need but in case of double destroy

        UIManager.HideDisableOverlay();
    }

    #region Input

    /// <summary>
    /// Clicks are ignored while the view is inactive; destroying the view runs the OnDestroy
    /// cleanup.
    /// </summary>
    [UsedImplicitly]
    public void CloseButtonClick()
    {
        if (!Active)
        {
            return;
        }

        this.SafeDestroy();
    }

    [UsedImplicitly]
    public void UpgradeButtonClick()
    {
        if (!Active)
        {
            return;
        }

        Upgrade();
    }

    /// <summary>
    /// Taps on the model play its tap animation, but only when a renderer exists.
    /// </summary>
    [UsedImplicitly]
    public void MercenaryImagePointerDown()
    {
        if (!Active)
        {
            return;
        }

        if (renderTextureRenderer != null)
        {
            renderTextureRenderer.TriggerMercenaryTapAnimation();
        }
    }

    /// <summary>
    /// Closes only when the view is not disposed and the close button exists and is interactable,
    /// so the back button does nothing while Disable is in effect; it returns false either way.
    /// </summary>
    protected override bool OnAndroidBackButton()
    {
        if (Disposed || closeButton == null || !closeButton.interactable)
        {
            return false;
        }

        CloseButtonClick();

        // don't process back button by anyone else
        return false;
    }

    #endregion

}
