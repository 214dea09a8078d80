/*
 * Keeps the user's soft currency, XP, level and quest points as old/new pairs and plays reward
 * animations that count from the old values to the new. Init collects widget references from the
 * currency and quest panels, then subscribes to user initialization and the scene-change event.
 * Property notifications only record new values, except quest points, which animate at once. When
 * the menu scene is entered, SetUpFightResultIcons plays a timed flow for the XP fill behind a
 * blocking overlay, and at the end resets the old values to the current ones. A level-up seen by
 * the XP animation opens the level-up panel, and closing that panel tells the quest panel to grant
 * its level-up reward.
 */
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using System.Collections.Generic;
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class MainMenuAnimationsView : BaseUIView
    {
        [SerializeField]
        private AnimatedIconView rewardIconContainer;
        [SerializeField]
        private UserCurrencyPanelView userCurrencyPanelView;
        [SerializeField]
        private CurrencyExplosionView currencyExplosionView;
        [SerializeField]
        private QuestPanelView questPanelView;

        private TMP_Text softCurrencyText;
        private RectTransform softCurrencyTarget;
        private RectTransform xpTarget;
        private TMP_Text xpText;
        private Image xpSlider;
        private RectTransform questPointsTarget;
        private TMP_Text questPointsText;
        private Image questPointsSlider;

        /// <summary>
        /// In each pair, "old" is the value already on screen and "new" is the latest value
        /// reported by the user; SetOldPropertyValues sets both to the current value.
        /// </summary>
        private uint oldSoftCurrency = 0;
        private uint newSoftCurrency = 0;
        private uint oldXp = 0;
        private uint newXp = 0;
        private uint oldLevel = 0;
        private uint newLevel = 0;
        private uint oldQuestPoints = 0;
        private uint newQuestPoints = 0;

        /// <summary>
        /// Set when the XP fill is prepared and read in OnXpTweenComplete to decide whether to open
        /// the level-up panel.
        /// </summary>
        private bool userLevelUp = false;
        GoTweenFlow resultIconFlow;

        private AppUser appUserInstance;

        /// <summary>
        /// Centre of the reference canvas, used as the spawn point of the XP explosion.
        /// </summary>
        private readonly Vector3 DefaultStartPosition = new Vector3(UIManager.ReferenceWidth / 2f, UIManager.ReferenceHeight / 2f);

        /// <summary>
        /// Inside the result flow, the first tween starts at 0.5 s and each later one 2 s after the
        /// previous, so a third tween would start at 4.5 s.
        /// </summary>
        const float resultIconStartDelay = 0.5f;
        const float resultIconIterationDelay = 2f;

        const float XpDelay = 1f;
        const float GoldDelay = 2f;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            // The references are collected and AppUser.Initialized is subscribed only while no
            // user has been captured yet.
            if (appUserInstance == null)
            {
                softCurrencyText = userCurrencyPanelView.SoftCurrencyLabel;
                softCurrencyTarget = userCurrencyPanelView.SoftCurrencyIcon;
                xpText = userCurrencyPanelView.XpLabel;
                xpTarget = userCurrencyPanelView.LevelIcon;
                xpSlider = userCurrencyPanelView.XpSlider;
                questPointsTarget = questPanelView.PointsTarget;
                questPointsText = questPanelView.ProgressText;
                questPointsSlider = questPanelView.RewardProgressImage;

                AppUser.Initialized += AppUserOnInitialized;
                if (AppUser.Instance != null) AppUserOnInitialized(AppUser.Instance);   // the menu is set up after the user came in
            }

            // Unregistering before registering keeps repeated Init calls from stacking
            // scene-change handlers.
            Parzival.Event.EventManager.Unregister("OutpostApp.SceneChange", OnAppSceneChange);
            Parzival.Event.EventManager.On("OutpostApp.SceneChange", OnAppSceneChange);
        }

        private void OnAppSceneChange(object source, object object0, object object1)
        {
            if (appUserInstance == null)
            {
                return;
            }

            // When the event's scene is Main, the current values become the baseline and nothing
            // animates, so gains made from then on are animated later.
            if (((Scene)object0).buildIndex == (int) OutpostScene.Main)
            {
                SetOldPropertyValues();
                return;
            }

            if (OutpostApp.Instance.ActiveScene != OutpostScene.Menu)
            {
                return;
            }

            // The animations are skipped when the load data is a MainSceneData whose exit mode is
            // Replay.
            if (OutpostModel.LoadSceneData != null && OutpostModel.LoadSceneData is MainSceneData)
            {
                if (((MainSceneData)OutpostModel.LoadSceneData).GameControllerExitMode == GameControllerExitMode.Replay)
                {
                    return;
                }
            }

            SetUpFightResultIcons();
        }

        /// <summary>
        /// Keeps the user, listens for its property changes and takes the current values as the
        /// baseline.
        /// </summary>
        private void AppUserOnInitialized(AppUser appUser)
        {
            appUserInstance = appUser;
            appUserInstance.PropertyChanged += AppUserOnPropertyChanged;

            SetOldPropertyValues();
        }

        private void SetOldPropertyValues()
        {
            oldSoftCurrency = appUserInstance.SoftCurrency;
            oldXp = appUserInstance.Xp;
            oldLevel = appUserInstance.Level;
            oldQuestPoints = appUserInstance.QuestPoints;

            newSoftCurrency = oldSoftCurrency;
            newXp = oldXp;
            newLevel = oldLevel;
            newQuestPoints = oldQuestPoints;
        }

        /// <summary>
        /// Level has no case here; it is read straight from the user when the XP animation is
        /// prepared.
        /// </summary>
        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SoftCurrency":
                    OnSoftCurrencyChanged();
                    break;
                case "Xp":
                    OnXpChanged();
                    break;
                case "QuestPoints":
                    OnQuestPointsChanged();
                    break;
            }
        }

        private void OnSoftCurrencyChanged()
        {
            newSoftCurrency = appUserInstance.SoftCurrency;
        }

        private void OnXpChanged()
        {
            newXp = appUserInstance.Xp;
        }

        private void OnQuestPointsChanged()
        {
            newQuestPoints = appUserInstance.QuestPoints;
            SetUpQuestPointIcons();
        }

        /// <summary>
        /// Only an increase animates: the explosion counts from old to new against the panel's
        /// target reward points, then old catches up so the same gain is not animated twice; a
        /// decrease leaves old unchanged.
        /// </summary>
        private void SetUpQuestPointIcons()
        {
            if (oldQuestPoints < newQuestPoints)
            {
                questPanelView.SetQuestRewardStatus(oldQuestPoints);

                var currencyExplosionViewInstance = Instantiate(currencyExplosionView);
                var spawnPosition = questPanelView.QuestItemContainer.position;
                currencyExplosionViewInstance.Init(UIManager.GetCanvas(UILayer.Foreground), (int)oldQuestPoints, (int)newQuestPoints, spawnPosition, questPointsTarget.position, "questPoints", questPointsText,questPointsSlider, (int)questPanelView.TargetRewardPoints, 1, true);
                oldQuestPoints = newQuestPoints;
            }
        }

        /// <summary>
        /// Builds a list of delayed tweens, plays them as one flow behind an overlay, or finishes
        /// at once when there is nothing to show.
        /// </summary>
        private void SetUpFightResultIcons()
        {
            List<AbstractGoTween> iconTweenList = new List<AbstractGoTween>();
            HideResultIcons();

            // XP Fillup
            if (oldXp != newXp)
            {
                userLevelUp = false;
                // The slider maximum is normally CurrentLevelXp; after a level-up it is the XP
                // span of the new level, e.g. a LevelXp of 1000 for the new level and 600 for the
                // previous one gives 400, clamped at zero.
                uint sliderMaxValue = appUserInstance.CurrentLevelXp;

                if (oldLevel < appUserInstance.Level)
                {
                    userLevelUp = true;
                    sliderMaxValue = (uint)Mathf.Max(ConfigManager.ConfigModel.GetUserLevelByLevel((int)appUserInstance.Level).LevelXp - ConfigManager.ConfigModel.GetUserLevelByLevel((int)appUserInstance.Level - 1).LevelXp, 0f);
                }
                // The bar starts from the old XP and old level, and the explosion then fills it
                // toward the new value.
                userCurrencyPanelView.SetXpFill((int)oldXp, (int)sliderMaxValue, (int)oldLevel);
                // A tween with an empty config works as a timer: its begin handler starts the XP
                // explosion and destroys the tween.
                var flowItem = new GoTween(gameObject, XpDelay, new GoTweenConfig());
                flowItem.setOnBeginHandler(OnXPDelayComplete);
                iconTweenList.Add(flowItem);
            }

            // With no tweens, the baseline is reset and HideDisableOverlay is called straight
            // away.
            if (iconTweenList.Count > 0)
            {
                // The overlay blocks input while the flow plays and is removed in
                // OnMenuAnimationsComplete.
                UIManager.ShowDisableOverlay(UILayer.Uberground);

                resultIconFlow = new GoTweenFlow();

                float delay = resultIconStartDelay;

                for (int i = 0; i < iconTweenList.Count; i++)
                {
                    resultIconFlow.insert(delay, iconTweenList[i]);
                    delay += resultIconIterationDelay;
                }

                resultIconFlow.setOnCompleteHandler(OnMenuItemAnimationComplete);
                resultIconFlow.play();
            }
            else
            {
                OnMenuAnimationsComplete();
            }
        }

        /// <summary>
        /// Works out the same slider maximum as SetUpFightResultIcons, then starts an explosion
        /// that counts XP from old to new, moving from screen centre to the level icon, with the
        /// level-up check hooked to its end.
        /// </summary>
        private void OnXPDelayComplete(AbstractGoTween abstractGoTween)
        {
            abstractGoTween.destroy();
            var currencyExplosionViewInstance = Instantiate(currencyExplosionView);
            var spawnPosition = DefaultStartPosition;
            int sliderMaxValue = (int)appUserInstance.CurrentLevelXp;

            if (oldLevel < appUserInstance.Level)
            {
                sliderMaxValue = (int)Mathf.Max(ConfigManager.ConfigModel.GetUserLevelByLevel((int)appUserInstance.Level).LevelXp - ConfigManager.ConfigModel.GetUserLevelByLevel((int)appUserInstance.Level - 1).LevelXp, 0f);
            }

            currencyExplosionViewInstance.Init(UIManager.GetCanvas(UILayer.Foreground), (int)oldXp, (int)newXp, spawnPosition, xpTarget.position, "xp", xpText, xpSlider, sliderMaxValue, (int)oldLevel, false);
            currencyExplosionViewInstance.OnFlowComplete += OnXpTweenComplete;
        }

        private void OnGoldDelayComplete(AbstractGoTween abstractGoTween)
        {
            abstractGoTween.destroy();
            var currencyExplosionViewInstance = Instantiate(currencyExplosionView);
            currencyExplosionViewInstance.Init(UIManager.GetCanvas(UILayer.Foreground), (int)oldSoftCurrency, (int)newSoftCurrency, transform.position, softCurrencyTarget.position, "gold", softCurrencyText);
        }

        /// <summary>
        /// Clears the flow reference, then hides the icons, resets the baseline and removes the
        /// overlay.
        /// </summary>
        private void OnMenuItemAnimationComplete(AbstractGoTween abstractGoTween)
        {
            abstractGoTween.destroy();

            resultIconFlow = null;
            HideResultIcons();
            OnMenuAnimationsComplete();
        }

        private void OnXpTweenComplete()
        {
            if (userLevelUp)
            {
                ShowLevelUpScreen();
            }
        }

        /// <summary>
        /// Once the level-up panel is open, the XP bar is redrawn with the user's current XP, level
        /// size and level, replacing the fill for the old level.
        /// </summary>
        private void ShowLevelUpScreen()
        {
            UserLevelUpPanelView userLevelUpPanelView = UIManager.ShowUserLevelUpPanel();
            userLevelUpPanelView.Closed += OnLevelUpComplete;
            userCurrencyPanelView.SetXpFill((int)appUserInstance.Xp, (int)appUserInstance.CurrentLevelXp, (int)appUserInstance.Level);
        }

        private void OnLevelUpComplete()
        {
            questPanelView.OnLevelUpQuestPointsRewarded();
        }

        private void OnMenuAnimationsComplete()
        {
            SetOldPropertyValues();
            UIManager.HideDisableOverlay();
        }

        private void HideResultIcons()
        {
            rewardIconContainer.Clear();
            rewardIconContainer.Hide();
        }

        /// <summary>
        /// Removes the scene-change handler, and the property handler only if a user was captured.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Parzival.Event.EventManager.Unregister("OutpostApp.SceneChange", OnAppSceneChange);

            if (appUserInstance == null)
            {
                return;
            }

            appUserInstance.PropertyChanged -= AppUserOnPropertyChanged;
        }
    }
}
