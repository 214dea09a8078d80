/*
 * Builds a crate reward popup: arena title, gold range, card total, per-rarity card counts and
 * crate sprite, plus either unlock controls or a progress bar. The overload of SetReward that
 * takes a CMReward and point counts hides both action buttons and the time row and shows progress.
 * The overload that takes a Reward stores it with its cost and affordability, then shows either
 * the buy or the start button. Init raises a foreground disable overlay, and OnDestroy hides it,
 * hides the pointer and drops every event subscriber. Each click handler raises its event only
 * while Active and then destroys the view.
 */
using System.Linq;
using System;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Game;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Date;
using Pellabex.Utils;
using Pellabex.Senso.Model.Config;
using Pellabex.Parzival.Assets;
using JetBrains.Annotations;
using TMPro;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UI;
using UnityEngine;
using UnityEngine.UI;

public class CrateOverviewView : BaseUIView
{
	public delegate void PurchaseClickEventHandler();
	public delegate void OpenClickEventHandler();
	public delegate void CloseClickEventHandler();

	public event PurchaseClickEventHandler PurchaseClick;
	public event OpenClickEventHandler OpenClick;
	public event CloseClickEventHandler CloseClick;

#pragma warning disable 0649
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button buyButton;

	[SerializeField]
	private Button startButton;

	[SerializeField]
	private TextMeshProUGUI arenaTitle;

	[SerializeField]
	private TextMeshProUGUI crateTitle;

	[SerializeField]
	private TextMeshProUGUI timeTitle;

	[SerializeField]
	private TextMeshProUGUI cardTitle;

	[SerializeField]
	private TextMeshProUGUI goldTitle;

	[SerializeField]
	private TextMeshProUGUI startNowTitle;

	[SerializeField]
	private TextMeshProUGUI buyNowTitle;

	[SerializeField]
	private TextMeshProUGUI goldAmountField;

	[SerializeField]
	private TextMeshProUGUI cardAmountField;

	[SerializeField]
	private TextMeshProUGUI commonAmountField;

	[SerializeField]
	private TextMeshProUGUI rareAmountField;

	[SerializeField]
	private TextMeshProUGUI epicAmountField;

	[SerializeField]
	private TextMeshProUGUI legendaryAmountField;

	[SerializeField]
	private TextMeshProUGUI timeAmountField;

	[SerializeField]
	private TextMeshProUGUI buyNowAmountField;

	[SerializeField]
	private TextMeshProUGUI progressText;

	[SerializeField]
	private Image progressImage;

	[SerializeField]
	private Image crateImage;

	[SerializeField]
	private Image commonCard;

	[SerializeField]
	private Image rareCard;

	[SerializeField]
	private Image epicCard;

	[SerializeField]
	private Image legendaryCard;

	[SerializeField]
	private TMP_ColorGradient unaffordableGradient;
#pragma warning restore 0649

	/// <summary>
	/// Alpha given to a rarity card image when the crate's rarity list lacks that rarity.
	/// </summary>
	private const float DisabledAlpha = 0.2f;
	/// <summary>
	/// Shown instead of a rarity count when the arena-scaled count is zero or below.
	/// </summary>
	private const string UnknownString = "???";

	/// <summary>
	/// These three fields are written only by the Reward overload of SetReward, and
	/// PopulateTextFields reads them, so they must be assigned before it runs.
	/// </summary>
	private Reward reward;
	private uint rewardCost;
	private bool affordable;

	public CrateOverviewView()
	{
	}

	public override void Init(string id, BaseUIView parent)
	{
		base.Init(id, parent);

		// This overlay stays up for the popup's lifetime, and OnDestroy hides it again.
		UIManager.ShowDisableOverlay(UILayer.Foreground, -1);
	}

	/// <summary>
	/// Progress variant: PopulateNonUnlockableTextFields fills the shared labels from the given
	/// config reward, since the stored reward field is not set on this path. Progress appears as
	/// text and as a fill ratio, so 3 of 10 points gives "3/10" and a fillAmount of 0.3.
	/// </summary>
	public void SetReward(CMReward rewardTarget, uint progressPoints, uint targetPoints)
	{
		this.PopulateNonUnlockableTextFields(rewardTarget);

		this.buyButton.gameObject.SetActive(false);
		this.startButton.gameObject.SetActive(false);

		// Hiding the parent object removes the time label and its value together.
		this.timeAmountField.transform.parent.gameObject.SetActive(false);

		this.progressText.SetText(string.Format("{0}/{1}", progressPoints, targetPoints));

		this.progressImage.fillAmount = (float) progressPoints / (float) targetPoints;
		
		this.progressText.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Unlock variant: the buy button shows when the crate is already unlocking and the start
	/// button otherwise, so exactly one of them is visible. The progress row is hidden on this
	/// path.
	/// </summary>
	public void SetReward(Reward rewardTarget, uint rewardCostTarget, bool affordableCost, bool alreadyUnlocking = false)
	{
		this.reward = rewardTarget;
		this.rewardCost = rewardCostTarget;
		this.affordable = affordableCost;

		this.PopulateTextFields();

		this.buyButton.gameObject.SetActive(alreadyUnlocking);
		this.startButton.gameObject.SetActive(!alreadyUnlocking);

		this.progressText.transform.parent.gameObject.SetActive(false);
	}

	private void PopulateTextFields()
	{
		// Every config amount below is scaled by this arena index through Apply.
		uint arenaIndex = AppUser.Instance.ArenaIndex;

		// This uses the reward's UserLevel, whereas the progress variant uses the user's own
		// Level.
		LocalisationManager.ApplyFormattedLocaleId(arenaTitle, "numbered_arena", this.reward.UserLevel);
		LocalisationManager.ApplyLocaleId(crateTitle, this.reward.CMReward.LocaleId);
		LocalisationManager.ApplyLocaleId(timeTitle, "reward_unlocks_time");
		LocalisationManager.ApplyLocaleId(cardTitle, "card_total_title");
		LocalisationManager.ApplyLocaleId(goldTitle, "shop_category_soft_currency");
		LocalisationManager.ApplyLocaleId(startNowTitle, "reward_start_unlock");
		LocalisationManager.ApplyLocaleId(buyNowTitle, "reward_force_unlock");

		// Gold appears as a min-max range, for example "50 - 120", with both ends scaled by the
		// arena index.
		LocalisationManager.ApplyLiteral(goldAmountField, string.Format("{0} - {1}",
			this.reward.CMReward.MinSoftCurrency.Apply(arenaIndex),
			this.reward.CMReward.MaxSoftCurrency.Apply(arenaIndex)));
		LocalisationManager.ApplyLiteral(cardAmountField, this.reward.CMReward.MaxMercenaryXp.Apply(arenaIndex).ToString());

		// Indices 0 to 3 become the ids "class_rarity_0" to "class_rarity_3" in SetupCard and also
		// index MaxRarityMercenaryXp.
		this.SetupCard(0, this.commonAmountField, this.commonCard);
		this.SetupCard(1, this.rareAmountField, this.rareCard);
		this.SetupCard(2, this.epicAmountField, this.epicCard);
		this.SetupCard(3, this.legendaryAmountField, this.legendaryCard);

		// This tries the asset named AssetId plus "_sprite" first and falls back to the bare
		// AssetId. If both lookups return null, the image gets a null sprite.
		Sprite crateSprite = AssetManager.GetObject<Sprite>(string.Format("{0}_sprite", this.reward.CMReward.AssetId));
		if (crateSprite == null) {
			crateSprite = AssetManager.GetObject<Sprite>(string.Format("{0}", this.reward.CMReward.AssetId));
		}
		this.crateImage.sprite = crateSprite;

		// While the countdown is running (remaining time above zero), the field shows the
		// remaining time. Otherwise it shows the full UnlockTime, cast to whole seconds.
		LocalisationManager.ApplyLiteral(timeAmountField, this.reward.UnlockRemainingTime > TimeSpan.Zero ?
			DateUtils.TimespanToFormattedString(this.reward.UnlockRemainingTime) : DateUtils.SecondsToFormattedString((int) this.reward.UnlockTime));
		LocalisationManager.ApplyFormattedLocaleId(buyNowAmountField, "hard_currency_price", this.rewardCost);

		// Only the unaffordable case changes the gradient, so an affordable price keeps whatever
		// preset the field already has.
		if (!this.affordable)
		{
			this.buyNowAmountField.colorGradientPreset = this.unaffordableGradient;
		}
	}

	/// <summary>
	/// Fills the labels shared by both variants from the reward passed in. It leaves out the time,
	/// start and buy labels, which this variant hides.
	/// </summary>
	private void PopulateNonUnlockableTextFields(CMReward cMreward)
	{
		LocalisationManager.ApplyFormattedLocaleId(arenaTitle, "numbered_arena", AppUser.Instance.Level);
		LocalisationManager.ApplyLocaleId(crateTitle, cMreward.LocaleId);
		LocalisationManager.ApplyLocaleId(cardTitle, "card_total_title");
		LocalisationManager.ApplyLocaleId(goldTitle, "shop_category_soft_currency");

		this.SetupCard(0, this.commonAmountField, this.commonCard, cMreward);
		this.SetupCard(1, this.rareAmountField, this.rareCard, cMreward);
		this.SetupCard(2, this.epicAmountField, this.epicCard, cMreward);
		this.SetupCard(3, this.legendaryAmountField, this.legendaryCard, cMreward);

		Sprite crateSprite = AssetManager.GetObject<Sprite>(string.Format("{0}_sprite", cMreward.AssetId));
		if (crateSprite == null)
		{
			crateSprite = AssetManager.GetObject<Sprite>(string.Format("{0}", cMreward.AssetId));
		}
		this.crateImage.sprite = crateSprite;
	}

	/// <summary>
	/// The forced reward wins when given; otherwise the stored reward is used. A listed rarity
	/// writes "x" plus its count, such as "x4", or "x???" when the count is zero. An unlisted
	/// rarity leaves the text as it is and fades the card image to DisabledAlpha.
	/// </summary>
	private void SetupCard(int rarityID, TMP_Text textTarget, Image cardImage, CMReward forceCMReward = null)
	{
		CMReward cmReward = forceCMReward != null ? forceCMReward : this.reward.CMReward;

		if (cmReward.ClassRarityIds.Contains("class_rarity_" + rarityID))
		{
			uint arenaIndex = AppUser.Instance.ArenaIndex;
			// rarityID indexes the per-rarity list directly, so a listed rarity needs an entry at
			// that position.
			int rarityValue = (int) cmReward.MaxRarityMercenaryXp[rarityID].Apply(arenaIndex);
			string finalString = rarityValue > 0 ? rarityValue.ToString() : UnknownString;
			LocalisationManager.ApplyLiteral(textTarget, string.Format("x{0}", finalString));
		}
		else
		{
			ColorUtils.SetImageTransparency(cardImage, DisabledAlpha);
		}
	}

	/// <summary>
	/// The three buttons follow the view's enabled state, so clicks cannot arrive while it is
	/// disabled.
	/// </summary>
	public override void Disable(bool recursively = true)
	{
		base.Disable(recursively);

		this.closeButton.interactable = false;
		this.buyButton.interactable = false;
		this.startButton.interactable = false;
	}

	public override void Enable(bool recursively = true)
	{
		base.Enable(recursively);

		this.closeButton.interactable = true;
		this.buyButton.interactable = true;
		this.startButton.interactable = true;
	}

	/// <summary>
	/// Undoes the overlay from Init and hides the pointer. It then detaches every handler so the
	/// destroyed view keeps no references to its subscribers.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		UIManager.HideDisableOverlay();
		UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
		UIManager.HideDisableOverlay();

		UIManager.HidePointer();

		if (this.PurchaseClick != null)
		{
			// GetInvocationList returns an array, so removing handlers inside this loop does not
			// disturb the iteration.
			foreach (PurchaseClickEventHandler deleg in this.PurchaseClick.GetInvocationList())
			{
				this.PurchaseClick -= deleg;
			}
		}

		if (this.OpenClick != null)
		{
			foreach (OpenClickEventHandler deleg in this.OpenClick.GetInvocationList())
			{
				this.OpenClick -= deleg;
			}
		}

		if (this.CloseClick != null)
		{
			foreach (CloseClickEventHandler deleg in this.CloseClick.GetInvocationList())
			{
				this.CloseClick -= deleg;
			}
		}
	}

	/// <summary>
	/// Invoked from the UI. PurchaseClick fires before SafeDestroy, so handlers run while the view
	/// still exists, and OnDestroy then detaches them.
	/// </summary>
	[UsedImplicitly]
	public void BuyButtonClick()
	{
		if (!this.Active)
		{
			return;
		}

		if (this.PurchaseClick != null)
		{
			this.PurchaseClick();
		}

		this.SafeDestroy();
	}

	/// <summary>
	/// Same pattern as BuyButtonClick: it is ignored unless Active, raises OpenClick and then
	/// destroys the view.
	/// </summary>
	[UsedImplicitly]
	public void OpenButtonClick()
	{
		if (!this.Active)
		{
			return;
		}

		if (this.OpenClick != null)
		{
			this.OpenClick();
		}

		this.SafeDestroy();
	}

	/// <summary>
	/// Same pattern again, with CloseClick.
	/// </summary>
	[UsedImplicitly]
	public void CloseButtonClick()
	{
		if (!this.Active)
		{
			return;
		}

		if (this.CloseClick != null)
		{
			this.CloseClick();
		}

		this.SafeDestroy();
	}

	/// <summary>
	/// The back key acts as the close button only if the view is not disposed and the close button
	/// exists and is interactable. A disabled popup therefore ignores it. The method returns false
	/// on both paths.
	/// </summary>
	protected override bool OnAndroidBackButton()
	{
		if (this.Disposed || this.closeButton == null || !this.closeButton.interactable)
		{
			return false;
		}

		this.CloseButtonClick();

		return false;
	}
}
