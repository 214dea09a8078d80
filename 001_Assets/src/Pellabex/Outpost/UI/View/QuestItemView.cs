/*
 * Renders one quest row in either an active state or a cooldown state. The active state shows the
 * title, progress, reward, help bubble and, once the quest is finished, a claim button; the
 * cooldown state shows the time left after a claim. Init picks the state from IsClaimed. The
 * cooldown state hooks the shared one-second TimeManager timer and refreshes the countdown each
 * tick until no time remains, then unhooks and raises CooldownEnded. Button handlers raise
 * Claimed, SkipSelected and HelpClicked, and OnDestroy unhooks the timer and clears subscribers.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Pellabex.Parzival.Assets;

namespace Pellabex.Outpost.UI.View
{
    public class QuestItemView : QuestView
    {
        public delegate void ClaimedEventHandler(QuestItemView source);

        public delegate void CooldownEndedEventHandler(QuestItemView source);

        public delegate void HelpBubbleClickEventHandler(QuestItemView source);

        [SerializeField] private GameObject activeStateGameObject;
        [SerializeField] private GameObject cooldownStateGameObject;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private Image progressBar;
        [SerializeField] private TMP_Text progressTotalText;
        [SerializeField] private TMP_Text questPointRewardText;
        [SerializeField] private GameObject completeGameObject;
        [SerializeField] private Button claimButton;
        [SerializeField] private TMP_Text claimButtonText;
        [SerializeField] private TMP_Text cooldownTitleText;
        [SerializeField] private TMP_Text cooldownTimeRemainingText;
        [SerializeField] private GameObject popupSkipQuestPrefabGameObject;
        [SerializeField] private Image contractIconImage;
        [SerializeField] private GameObject helpBubble;
        [SerializeField] private TMP_Text helpText;

        public event HelpBubbleClickEventHandler HelpClicked;

        public event ClaimedEventHandler Claimed;
        public event CooldownEndedEventHandler CooldownEnded;

        public event ClaimedEventHandler SkipSelected;

        /// <summary>
        /// Init must run before anything reads Quest, since every other member works from the quest
        /// stored here.
        /// </summary>
        public void Init(string id, BaseUIView parent, Quest quest)
        {
            base.Init(id, parent);

            Quest = quest;

            // A claimed quest goes straight to the cooldown view and skips the active setup
            // entirely.
            if (Quest.IsClaimed)
            {
                EnableCooldownState();
                return;
            }
            
            EnableActiveState();
        }

        private void EnableActiveState()
        {
            // The title uses class names, weapon ids, both or neither as format arguments after
            // the goal count, depending on which requirement lists are non-empty.
            if (Quest.RequiredClassIds.Length > 0 && Quest.RequiredWeaponIds.Length > 0)
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals,ParseClassLocales(), ParseWeaponIds());
            }
            else if (Quest.RequiredClassIds.Length > 0)
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals,ParseClassLocales());
            }
            else if (Quest.RequiredWeaponIds.Length > 0)
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals, ParseWeaponIds());
            }
            else
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals);
            }
            
            LocalisationManager.ApplyLiteral(progressTotalText, $"{Quest.Progression}/{Quest.Goals}");
            // The fill is fractional; for example, Progression 7 with Goals 10 gives 0.7.
            progressBar.fillAmount = (float) Quest.Progression / Quest.Goals;
            questPointRewardText.text = Convert.ToString(Quest.QuestPoints);

            // Only a finished, unclaimed quest turns the claim panel on; this method never turns
            // it off.
            if (Quest.IsFinished && !Quest.IsClaimed)
            {
                EnableClaimQuest();
            }

            var iconName = string.IsNullOrEmpty(Quest.Icon) ? "kill" : Quest.Icon.ToLower();

            var iconPath = string.Format("ui_contracticon_{0}.png", iconName);
            var icon =  AssetManager.LoadFromBundleAndPath<Sprite>("initial", $"Assets/Outpost/Textures/UI/ContractIcons/{iconPath}");
            LocalisationManager.ApplyLocaleId(helpText, Quest.InfoLocaleId);
            contractIconImage.sprite = icon;

            // The help bubble starts closed and the cooldown layer is hidden, so only the active
            // layer shows.
            helpBubble.SetActive(false);
            cooldownStateGameObject.SetActive(false);
            activeStateGameObject.SetActive(true);
        }

        private void EnableCooldownState()
        {
            // With time left, the countdown is drawn at once and then refreshed per tick. A
            // claimed quest already at zero raises CooldownEnded straight away without registering
            // the timer.
            if (Quest.IsClaimed && Quest.CooldownRemainingTime.TotalSeconds > 0)
            {
                cooldownTitleText.text = LocalisationManager.GetLocale("quest_cooldown_title");
                LocalisationManager.ApplyLocaleId(cooldownTitleText, "quest_cooldown_title");

                TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer",
                    CooldownTimeRemainingOnTimeManagerOneSecondTimerTick);

                SetCooldownTimeRemaining();
            }
            else
            {
                CooldownEnded?.Invoke(this);
            }

            helpBubble.SetActive(false);
            activeStateGameObject.SetActive(false);
            cooldownStateGameObject.SetActive(true);
        }

        private void SetCooldownTimeRemaining()
        {
            // The tick that finds the cooldown over unhooks itself before raising CooldownEnded,
            // so later ticks do not raise it again.
            if (Quest.IsClaimed)
            {
                if (Quest.CooldownRemainingTime.TotalSeconds <= 0)
                {
                    TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer",
                        CooldownTimeRemainingOnTimeManagerOneSecondTimerTick);

                    CooldownEnded?.Invoke(this);
                    
                    return;
                }
            }

            // The time is rounded up to whole seconds so a partial second still shows; for
            // example, 59.3 s remaining displays as 60 s.
            var formattedTimeRemaining =
                DateUtils.TimespanToFormattedString(
                    TimeSpan.FromSeconds(Mathf.CeilToInt((float) Quest.CooldownRemainingTime.TotalSeconds)));

            cooldownTimeRemainingText.SetText(formattedTimeRemaining);
        }

        private void EnableClaimQuest()
        {
            completeGameObject.SetActive(true);
            LocalisationManager.ApplyLocaleId(claimButtonText, "reward_claim");
        }

        private void CooldownTimeRemainingOnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
        {
            SetCooldownTimeRemaining();
        }

        public void HideHelpBubble()
        {
            helpBubble.SetActive(false);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void HelpButtonClick()
        {
            // Toggles the bubble; HelpClicked fires only when it opens, not when it closes.
            helpBubble.SetActive(!helpBubble.activeSelf);

            if (helpBubble.activeSelf)
            {
                HelpClicked?.Invoke(this);
            }
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void ClaimQuestButtonClick()
        {
            // Clicks are ignored while the view's Active flag is false.
            if (!Active)
            {
                return;
            }

            // Disabling the button first stops a repeated click from raising Claimed a second time
            // before the owner reacts.
            claimButton.interactable = false;

            Claimed?.Invoke(this);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void SkipQuestButtonClick()
        {
            if (!Active)
            {
                return;
            }

            // Its prefab's skip popup: skipped now for hard currency, or for nothing once the skip timeout is over
            var skipView = Pellabex.Parzival.UnityObject.UnityObjectUtils.InstantiateGameObjectWithComponent<QuestSkipView>(popupSkipQuestPrefabGameObject, "QuestSkipView", Pellabex.Parzival.UI.UIManager.GetCanvas(Pellabex.Parzival.UI.UILayer.Foreground), false);
            // The popup is told whether hard currency covers the quest's ForceSkipCurrencyCost,
            // and a skip chosen there is relayed as SkipSelected with this row as the source.
            skipView.Init(skipView.gameObject.name, null, AppUser.Instance.HardCurrency >= Quest.ForceSkipCurrencyCost, Quest);
            skipView.SkipClick += () => SkipSelected?.Invoke(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The one-second callback is unhooked here because the cooldown state leaves it
            // registered until the countdown reaches zero.
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer",
                CooldownTimeRemainingOnTimeManagerOneSecondTimerTick);

            // Each handler is removed from a snapshot of the invocation list so listeners are not
            // left referenced by the destroyed row.
            if (Claimed != null)
            {
                foreach(var handler in Claimed.GetInvocationList()) 
                {
                    Claimed -= (ClaimedEventHandler)handler;
                }
            }
            
            if (CooldownEnded != null)
            {
                foreach(var handler in CooldownEnded.GetInvocationList()) 
                {
                    CooldownEnded -= (CooldownEndedEventHandler)handler;
                }
            }
            
            if (HelpClicked != null)
            {
                foreach(var handler in HelpClicked.GetInvocationList()) 
                {
                    HelpClicked -= (HelpBubbleClickEventHandler)handler;
                }
            }
        }
    }
}
