/*
 * Shows one reward slot by making exactly one of three child views visible for the reward's
 * current state, and drives unlock, force and open requests through RewardManager. Init subscribes
 * to the reward's PropertyChanged, so every later state change re-runs Refresh. A click in the
 * Default or Unlocking state requests the force cost and opens an overview panel. Open there
 * starts the unlock. Purchase fetches the cost again and shows a confirmation popup, which either
 * forces the reward or leads to the shop. Each request marks the view busy and disables the parent
 * until its callback or event arrives.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Rewards;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class DefaultRewardView : BaseUIView
{
	[SerializeField] private IdleRewardView idleRewardView;
	[SerializeField] private UnlockingRewardView unlockingRewardView;
	[SerializeField] private CompleteRewardView completeRewardView;
	[SerializeField] private GameObject overviewPanelPrefabGameObject;
	private CrateOverviewView overviewView;

	public Reward Reward { get; private set; }

	public void Init(string id, BaseUIView parent, Reward reward)
	{
		Init(id, parent);

		Reward = reward;
		reward.PropertyChanged += RewardOnPropertyChanged;

		// The reward's config entry supplies the asset id. A sprite named with the "_sprite"
		// suffix is tried first, and the bare asset id is the fallback.
		CMReward cmCard = ConfigManager.ConfigModel.GetRewardById(reward.RewardId);
		Sprite spriteAsset = AssetManager.GetObject<Sprite>($"{cmCard.AssetId}_sprite");
		if (spriteAsset == null)
		{
			spriteAsset = AssetManager.GetObject<Sprite>($"{cmCard.AssetId}");
		}
		
		// All three children get the same reward and sprite; Refresh decides which of them is
		// visible.
		idleRewardView.Init(idleRewardView.gameObject.name, this, Reward, spriteAsset);
		unlockingRewardView.Init(unlockingRewardView.gameObject.name, this, Reward, spriteAsset);
		completeRewardView.Init(completeRewardView.gameObject.name, this, Reward, spriteAsset);

		AddChildrenUIView(idleRewardView);
		AddChildrenUIView(unlockingRewardView);
		AddChildrenUIView(completeRewardView);
		
		// Runs once here so the initial visibility matches the reward's state before any change
		// event fires.
		Refresh();
	}

	private void RewardOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
	{
		Refresh();
	}

	public void Refresh()
	{
		// Each handled state shows one child and hides the other two. A state outside these three
		// leaves visibility as it was.
		switch (Reward.State)
		{
			case RewardState.Default:
			{
				this.idleRewardView.Show(false, true);
				this.unlockingRewardView.Hide(false, true);
				this.completeRewardView.Hide(false, true);
				break;
			}
			case RewardState.Unlocking:
			{
				this.idleRewardView.Hide(false, true);
				this.unlockingRewardView.Show(false, true);
				this.completeRewardView.Hide(false, true);
				break;
			}
			case RewardState.Unlocked:
			{
				this.idleRewardView.Hide(false, true);
				this.unlockingRewardView.Hide(false, true);
				this.completeRewardView.Show(false, true);
				break;
			}
		}
	}

	private void TryUnlock()
	{
		StartBusy();
		DisableParent(true, true);

		// Handlers are attached before the request is sent. Both the success and the error handler
		// detach them, so a repeated click does not stack subscriptions.
		RewardManager.RewardForceCost += RewardManagerOnForceCost;
		RewardManager.RewardForceCostError += RewardManagerOnForceCostError;
		RewardManager.GetForceRewardCost(Reward);
	}

	private void RewardManagerOnForceCost(RewardForceCostResponse rewardForceCostResponse)
	{
		StopBusy();
		EnableParent();

		RewardManager.RewardForceCost -= RewardManagerOnForceCost;
		RewardManager.RewardForceCostError -= RewardManagerOnForceCostError;

		overviewView = UnityObjectUtils.InstantiateGameObjectWithComponent<CrateOverviewView>(overviewPanelPrefabGameObject, "CrateOverviewView", UIManager.GetCanvas(UILayer.Foreground), false);
		overviewView.Init(overviewView.gameObject.name, null);

		// Insufficient only when the cost strictly exceeds the balance: a cost of 10 with a
		// balance of 10 gives false.
		bool insufficientHardCurrency = rewardForceCostResponse.HardCurrencyCost > AppUser.Instance.HardCurrency;

		// The extra true argument is passed when any of the user's default rewards is already
		// unlocking.
		if (AppUser.Instance.DefaultRewards.Any(reward => reward.State == RewardState.Unlocking))
		{
			overviewView.SetReward(Reward, rewardForceCostResponse.HardCurrencyCost, insufficientHardCurrency, true);
		}
		else
		{
			overviewView.SetReward(Reward, rewardForceCostResponse.HardCurrencyCost, insufficientHardCurrency);
		}
		
		// Both handlers are detached by whichever button is clicked first, so the panel triggers
		// at most one action.
		overviewView.OpenClick += OnOverviewViewOpenClicked;
		overviewView.PurchaseClick += OnOverviewViewPurchaseClicked;
	}

	private void RewardManagerOnForceCostError(string message)
	{
		RewardManager.RewardForceCost -= RewardManagerOnForceCost;
		// This error handler is shared by TryUnlock and Force, so it removes both possible success
		// handlers.
		RewardManager.RewardForceCost -= RewardManagerOnRewardForceCost;
		RewardManager.RewardForceCostError -= RewardManagerOnForceCostError;
		
		StopBusy();
		EnableParent();
	}

	private void OnOverviewViewPurchaseClicked()
	{
		overviewView.OpenClick -= OnOverviewViewOpenClicked;
		overviewView.PurchaseClick -= OnOverviewViewPurchaseClicked;
		
		Force();
	}

	private void OnOverviewViewOpenClicked()
	{
		overviewView.OpenClick -= OnOverviewViewOpenClicked;
		overviewView.PurchaseClick -= OnOverviewViewPurchaseClicked;
		
		BeginUnlock();
	}

	private void Force()
	{
		StartBusy();
		DisableParent(true, true);

		// Same cost request as TryUnlock, but the response goes to the popup flow instead of the
		// overview panel.
		RewardManager.RewardForceCost += RewardManagerOnRewardForceCost;
		RewardManager.RewardForceCostError += RewardManagerOnForceCostError;
		RewardManager.GetForceRewardCost(Reward);
	}

	private void BeginUnlock()
	{
		StartBusy();
		DisableParent(true, true);
			
		RewardManager.UnlockReward(Reward, OnRewardOperationComplete);
	}

	private void RewardManagerOnRewardForceCost(RewardForceCostResponse rewardForceCostResponse)
	{
		RewardManager.RewardForceCost -= RewardManagerOnRewardForceCost;
		RewardManager.RewardForceCostError -= RewardManagerOnForceCostError;
		
		StopBusy();
		EnableParent();
		
		// Affordable when the balance is at least the cost, matching the strict check used for the
		// overview: cost 10 with balance 10 shows the confirmation popup.
		if(AppUser.Instance.HardCurrency>=rewardForceCostResponse.HardCurrencyCost)
		{
			PopupView confirmationPopUp = UIManager.ShowPopup("force_reward_popup_title".ToLocale(), new Locale("affordable_force_reward_popup_body", rewardForceCostResponse.HardCurrencyCost), new[] { "option_cancel".ToLocale(), "option_accept".ToLocale() });
			confirmationPopUp.OptionSelected += ForceRewardPopupViewOnOptionSelected;
		}
		else
		{
			// With the shop disabled, only a single accept option is offered and a different body
			// text is used.
			Locale[] locales = ConfigManager.Config.ShopEnabled ? new[] { "option_cancel".ToLocale(), "option_accept".ToLocale() } : new[] { "option_accept".ToLocale() };
			string bodyKey = ConfigManager.Config.ShopEnabled ? "unaffordable_force_reward_popup_body" : "unaffordable_force_reward_ns_popup_body";
			PopupView confirmationPopUp = UIManager.ShowPopup("force_reward_popup_title".ToLocale(), new Locale(bodyKey, rewardForceCostResponse.HardCurrencyCost), locales);
			confirmationPopUp.OptionSelected += OpenShopPopupViewOnOptionSelected;

		}
	}

	private void ForceRewardPopupViewOnOptionSelected(PopupView source, uint optionIndex)
	{
		source.OptionSelected -= ForceRewardPopupViewOnOptionSelected;

		// This is the forcing option
		if (optionIndex != 1) return;
		
		StartBusy();
		DisableParent(true, true);

		RewardManager.ForceReward(Reward, OnRewardOperationComplete);
	}

	private void OpenShopPopupViewOnOptionSelected(PopupView source, uint optionIndex)
	{
		source.OptionSelected -= OpenShopPopupViewOnOptionSelected;

		// This is the accept option
		if (optionIndex != 1) return;
		
		// Accept leads to the shop only when it is enabled. Otherwise the popup simply closes.
		if (ConfigManager.Config.ShopEnabled)
		{
			OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
		}
	}

	private void Open()
	{
		StartBusy();
		DisableParent(true, true);
			
		RewardManager.OpenReward(Reward, OnRewardOperationComplete);
	}

	/// <summary>
	/// Both outcomes only clear the busy state. The visible state changes only through the reward's
	/// PropertyChanged.
	/// </summary>
	private void OnRewardOperationComplete(bool success)
	{
		StopBusy();
		EnableParent();
	}
	
	[UsedImplicitly]
	public void ButtonClick()
	{
		// Ignores clicks while the view is inactive, for example while a request is pending and
		// the parent is disabled.
		if (!Active) return;
		
		switch (Reward.State)
		{
			case RewardState.Default:
			{
				TryUnlock();
				break;
			}
			case RewardState.Unlocking:
			{
				TryUnlock();
				break;
			}
			case RewardState.Unlocked:
			{
				Open();
				break;
			}
			default:
			{
				// Any state other than the three known ones is rejected with an exception.
				throw new ArgumentOutOfRangeException();
			}
		}
	}

	private void OnEnable()
	{
		// OnEnable can fire before Init has assigned Reward, so Refresh is skipped until
		// initialised.
		if (!Initialised) return;
		Refresh();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// Detaching stops the reward from keeping this destroyed view referenced and calling
		// Refresh on it.
		Reward.PropertyChanged -= RewardOnPropertyChanged;
	}
}
