/*
 * Displays the user's free reward. When it is unlocked, the container shows, the text reads the
 * open prompt and the button is enabled. Otherwise the container is hidden, the view is disabled
 * and a one-second timer updates a countdown. Refresh runs after Init, after VictoryRewardPoints
 * or RewardMap change, on re-enable, when the countdown reaches zero and after an open completes.
 * Every Refresh first unregisters the timer, so at most one registration is active.
 */
using System;
using System.ComponentModel;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View.Rewards
{
	public class FreeRewardPanelView : BaseUIView
	{
		[SerializeField] private GameObject freeRewardContainer;
		[SerializeField] private Button button;
		[SerializeField] private TMP_Text remainingTimeText;
		[SerializeField] private TMP_Text freeRewardLabelText;
		[SerializeField] private TMP_Text freeRewardOpenLabelText;
		
		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
			
			AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

			LocalisationManager.ApplyLocaleId(freeRewardLabelText, "free_reward_label");
			LocalisationManager.ApplyLocaleId(freeRewardOpenLabelText, "free_reward_open_label");
			
			Refresh();
		}

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);
			if(Busy) return;
			button.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);
			button.interactable = false;
		}

		private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			switch (propertyChangedEventArgs.PropertyName)
			{
				case nameof(AppUser.VictoryRewardPoints):
				case nameof(AppUser.RewardMap):
				{
					Refresh();
					break;
				}
			}
		}

		private void Refresh()
		{
			Reward freeReward = AppUser.Instance.FreeReward;

			// Unregistering first keeps repeated Refresh calls from stacking timer callbacks.
			TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
			
			if (freeReward == null)
			{
				freeRewardContainer.SetActive(false);
				Disable(true);
			}
			else
			{
				if (freeReward.State == RewardState.Unlocked)
				{
					freeRewardContainer.SetActive(true);
					remainingTimeText.ApplyLocale("open_reward");
					Enable(true);
				}
				else
				{
					freeRewardContainer.SetActive(false);
					Disable(true);
					
					TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
					// Called once immediately so the countdown text is correct before the first
					// timer tick.
					OnTimeManagerOneSecondTimerTick("TimeManager.OneSecondTimer", 0f);
				}
			}
		}

		private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
		{
			Reward freeReward = AppUser.Instance.FreeReward;
			
			// Rounds up, so 2.3 seconds left shows 3 and 0.4 seconds shows 1 rather than 0.
			remainingTimeText.text = DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float)freeReward.UnlockRemainingTime.TotalSeconds)));

			// At zero or below, Refresh re-reads the state. If the reward is still not unlocked,
			// the timer is registered again.
			if (freeReward.UnlockRemainingTime.TotalSeconds <= 0)
			{
				Refresh();
			}
		}
		
		[UsedImplicitly]
		public void ButtonClick()
		{
			if (!Active) return;
			
			StartBusy();
			Disable(true);
			
			RewardManager.OpenReward(AppUser.Instance.FreeReward, OnOpenRewardComplete);
		}

		/// <summary>
		/// Refresh runs after Enable because Enable turns the button on, and Refresh disables it
		/// again when no unlocked free reward remains.
		/// </summary>
		private void OnOpenRewardComplete(bool succeess)
		{
			StopBusy();
			Enable(true);
			Refresh();
		}
		
		private void OnDisable()
		{
			TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
		}
		
		private void OnEnable()
		{
			if (!Initialised) return;
			Refresh();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// The user instance may already be gone during teardown, so the handler is detached
			// only when it exists.
			if (AppUser.Instance != null)
			{
				AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
			}
			
			TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
		}
	}
}
