/*
 * Shows progress toward a victory reward and lets the player open it, or shows a countdown until
 * the next one can arrive. Init subscribes to AppUser property changes, loads the reward icon once
 * and calls Refresh. Later property changes, a finished reward opening or an expired countdown
 * call Refresh again, which rebuilds the whole panel from AppUser and config. The one-second timer
 * callback is registered only when the cooldown state is shown, and is removed at the start of
 * each refresh, on Disable and on destroy. While Busy is set during an opening, Enable does not
 * switch the panel back to its active state.
 */
using JetBrains.Annotations;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class VictoryRewardPanelView : BaseUIView
    {
        #region Member Variables
        [SerializeField]
        private TMP_Text victoryRewardLabelText;
        
        [SerializeField]
        private TMP_Text victoryRewardOpenLabelText;
        
        [SerializeField]
        private GumSlider victoryPointSlider;
        
        [SerializeField]
        private RectTransform victoryPointIcon;
        
        [SerializeField]
        private Image victoryRewardIconProgress;
        
        [SerializeField]
        private Image victoryRewardIconButton;
        
        [SerializeField]
        private Image victoryRewardIconCooldown;
        
        [SerializeField]
        private TMP_Text victoryPointText;
        
        [SerializeField]
        private GameObject victoryRewardContainer;
        
        [SerializeField]
        private Button button;
        
        [SerializeField]
        private GameObject rewardCooldownContainer;
        
        [SerializeField]
        private TMP_Text rewardCooldownTitle;
        
        [SerializeField]
        private TMP_Text rewardCooldownTime;
        
        /// <summary>
        /// The moment the cooldown ends, set by UpdateCooldownTime from the last reward date plus
        /// the configured timeout.
        /// </summary>
        private DateTime rewardCooldownDate;
        /// <summary>
        /// Time left until rewardCooldownDate, never negative; read by the branch in
        /// UpdateVictoryRewardPanelState, the tick handler and ShowCooldownState.
        /// </summary>
        private TimeSpan cooldownTimeRemaining;

        /// <summary>
        /// Config id of the victory reward whose asset supplies the three icon sprites.
        /// </summary>
        private const string victoryRewardId = "reward_key";
        #endregion
        
        #region Properties
        public RectTransform VictoryPointIcon { get { return victoryPointIcon; } }
        public GumSlider VictoryPointSlider { get { return victoryPointSlider; } }
        public TMP_Text VictoryPointLabel { get { return victoryPointText; } }
        #endregion

        /// <summary>
        /// The PropertyChanged subscription made here is removed in OnDestroy.
        /// </summary>
        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            
            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;
            
            LocalisationManager.ApplyLocaleId(victoryRewardLabelText, "victory_reward_label");
            LocalisationManager.ApplyLocaleId(victoryRewardOpenLabelText, "victory_reward_open_label");
            LocalisationManager.ApplyLocaleId(rewardCooldownTitle, "victory_reward_label");
            
            LoadVictoryRewardIcons();
            Refresh();
        }

        /// <summary>
        /// Looks up "&lt;AssetId&gt;_sprite" first and falls back to the bare AssetId, then puts
        /// the same sprite on the progress, button and cooldown images. If the reward or both
        /// sprites are missing, the images keep the sprite they already had.
        /// </summary>
        private void LoadVictoryRewardIcons()
        {
            var victoryReward = ConfigManager.ConfigModel.GetRewardById(victoryRewardId);
            if (victoryReward != null)
            {
                var icon = AssetManager.GetObject<Sprite>($"{victoryReward.AssetId}_sprite");
                if (icon == null)
                {
                    icon = AssetManager.GetObject<Sprite>($"{victoryReward.AssetId}");
                }

                if (icon != null)
                {
                    victoryRewardIconProgress.sprite = icon;
                    victoryRewardIconButton.sprite = icon;
                    victoryRewardIconCooldown.sprite = icon;
                }
            }
        }

        /// <summary>
        /// While Busy, only the base enable runs: the cooldown container is left as it is and the
        /// button stays non-interactable until OnOpenRewardComplete calls StopBusy and then Enable.
        /// </summary>
        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            
            if (Busy)
            {
                return;
            }
            
            ShowActiveState();
            button.interactable = true;
        }

        /// <summary>
        /// Also stops the countdown ticks, so any path that disables the panel leaves no timer
        /// callback behind until ShowCooldownState registers it again.
        /// </summary>
        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            button.interactable = false;
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
        }

        /// <summary>
        /// The three AppUser properties that feed the panel all trigger the same full refresh;
        /// other property names are ignored.
        /// </summary>
        private void AppUserOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "VictoryRewardPoints":
                {
                    Refresh();
                    break;
                }
                case "RewardMap":
                {
                    Refresh();
                    break;
                }
                case "VictoryRewardDate":
                {
                    Refresh();
                    break;
                }
            }
        }

        private void Refresh()
        {
            UpdateVictoryRewardPanelState();
        }

        /// <summary>
        /// Ten points fill the slider: for example, 7 points gives a fill of 0.7 and the text
        /// "7/10".
        /// </summary>
        public void SetVictoryPointSlider(int victoryPoints)
        {
            victoryPointSlider.SetFill(victoryPoints / 10.0f, false, false);
            victoryPointText.text = $"{victoryPoints}/10";
        }

        public void SetVictoryRewardVisibility(bool isVisible)
        {
            victoryRewardContainer.SetActive(isVisible);
        }

        /// <summary>
        /// Chooses between three states. With a pending VictoryReward, the container is shown and
        /// the panel enabled. Without one, the container is hidden and the panel disabled, then the
        /// countdown is shown if time remains; otherwise the cooldown container is hidden.
        /// </summary>
        public void UpdateVictoryRewardPanelState()
        {
            // Every refresh starts with no tick callback, so a refresh that ends in any state
            // other than the cooldown leaves no ticks running.
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            
            // Must run before the branch below, because the choice between the cooldown and active
            // states reads cooldownTimeRemaining.
            UpdateCooldownTime();
            
            SetVictoryPointSlider((int)AppUser.Instance.VictoryRewardPoints);

            var victoryReward = AppUser.Instance.VictoryReward;
            
            SetVictoryRewardVisibility(victoryReward != null);

            if (victoryReward == null)
            {
                Disable();
                if (cooldownTimeRemaining.TotalSeconds > 0.0)
                {
                    ShowCooldownState();
                }
                else
                {
                    ShowActiveState();
                }
            }
            else
            {
                Enable();
            }
        }

        /// <summary>
        /// Ticks act only while the countdown is visible. Seconds are rounded up, so 29.2 s left
        /// shows as 30 s. At zero, Refresh re-evaluates the state, which ends in ShowActiveState
        /// when no reward is pending.
        /// </summary>
        private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
        {
            if (rewardCooldownContainer.activeSelf)
            {
                UpdateCooldownTime();
                rewardCooldownTime.SetText(DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float)cooldownTimeRemaining.TotalSeconds))));
                if (cooldownTimeRemaining.TotalSeconds <= 0.0)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Remaining = (VictoryRewardDate + VictoryRewardTimeout ms + ServerDateOffset) -
        /// UtcNowWithServerOffset, clamped at zero. For example, a timeout of 3,600,000 ms with the
        /// current offset time 59 min 30 s past the shifted reward date leaves 30 s; past the end
        /// it stays 0.
        /// </summary>
        private void UpdateCooldownTime()
        {
            rewardCooldownDate = AppUser.Instance.VictoryRewardDate.AddMilliseconds(ConfigManager.Config.VictoryRewardTimeout);
            var rewardCooldownServerDate = rewardCooldownDate + DateUtils.ServerDateOffset;
            cooldownTimeRemaining = rewardCooldownServerDate - DateUtils.UtcNowWithServerOffset;
            if (cooldownTimeRemaining.TotalMilliseconds < 0.0)
            {
                cooldownTimeRemaining = new TimeSpan(0);
            }
        }

        /// <summary>
        /// Registers the tick and calls it once straight away. That call only updates the text when
        /// the cooldown container is already active, so the text is also set here before the
        /// container is shown.
        /// </summary>
        private void ShowCooldownState()
        {
            TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            OnTimeManagerOneSecondTimerTick("TimeManager.OneSecondTimer", 0);
            
            rewardCooldownTime.SetText(DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float)cooldownTimeRemaining.TotalSeconds))));
            rewardCooldownContainer.SetActive(true);
        }
        
        private void ShowActiveState()
        {
            rewardCooldownContainer.SetActive(false);
        }

        #region UI Events
        /// <summary>
        /// Ignored unless the view is Active. StartBusy comes before Disable so that an Enable
        /// during the opening cannot restore the active state. The reward passed is the one pending
        /// on AppUser at click time.
        /// </summary>
        [UsedImplicitly]
        public void ButtonClick()
        {
            if (!Active)
                return;

            StartBusy();
            Disable(true);
            RewardManager.OpenReward(AppUser.Instance.VictoryReward, OnOpenRewardComplete);
        }
        #endregion

        /// <summary>
        /// The success flag is not read. StopBusy must come before Enable, or Enable would be cut
        /// short by Busy. Refresh then rebuilds the panel from AppUser, and disables it again if no
        /// reward is left.
        /// </summary>
        private void OnOpenRewardComplete(bool succeess)
        {
            StopBusy();
            Enable(true);
            Refresh();
        }

        /// <summary>
        /// Removes the tick and the AppUser handler; the unsubscribe is skipped when
        /// AppUser.Instance is null.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }
    }
}
