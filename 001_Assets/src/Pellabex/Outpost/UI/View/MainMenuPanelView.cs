/*
 * Root panel of the main menu: it localizes and sets up the game-mode buttons, initializes its
 * child views and turns button clicks into a switch to the Game scene. Config flags hide the
 * supply and survival buttons, and the quest panel is initialized only when quests are enabled.
 * Enable and Disable switch the three mode buttons directly. The play handlers need the panel to
 * be active and the app to be bootstrapped. The mercenary selection panel's accept handler also
 * starts a game, using the last mode that was picked.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Outpost.Model.Config;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Pellabex.Senso.Model;

namespace Pellabex.Outpost.UI.View
{
    public class MainMenuPanelView : RootPanelView
    {
        [SerializeField]
        private Button settingButton;
        [SerializeField]
        private MainMenuMercenaryView mainMenuMercenaryView;
        [SerializeField]
        private TMP_Text supplyGameModePlayButtonText;
        [SerializeField]
        private GameObject supplyGameModePlayButtonTimerGameObject;
        [SerializeField]
        private TMP_Text supplyGameModePlayButtonTimerLabelText;
        [SerializeField]
        private TMP_Text supplyGameModePlayButtonTimerText;
        [SerializeField]
        private TMP_Text survivalGameModePlayButtonText;
        [SerializeField] 
        private TMP_Text observeGameModePlayButtonText;
        [SerializeField]
        private Button supplyGameModePlayButton;
        [SerializeField]
        private Button survivalGameModePlayButton;
        [SerializeField]
        private Button observerButton;
        [SerializeField]
        private QuestPanelView questPanelView;
        [SerializeField]
        private GameObject settingPanelPrefabGameObject;
        [SerializeField]
        private MainMenuAnimationsView mainMenuAnimationsView;
        /// <summary>
        /// Written by the supply and survival handlers and read when the mercenary selection is
        /// accepted; until then it holds the enum's default value.
        /// </summary>
        private GameMode selectedGameMode;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            // Only the mercenary view is added as a child here; the animations and quest views are
            // initialized but not added.
            AddChildrenUIView(mainMenuMercenaryView);

            // localizations for supply game mode play button
            supplyGameModePlayButtonText.ApplyLocale("supply_mode");

            // Refresh survival localization
            survivalGameModePlayButtonText.ApplyLocale("survival_mode");

            // Refresh observer localization
            observeGameModePlayButtonText.ApplyLocale("observer_mode");

            // The supply timer starts hidden with empty labels.
            supplyGameModePlayButtonTimerGameObject.SetActive(false);
            supplyGameModePlayButtonTimerLabelText.text = string.Empty;
            supplyGameModePlayButtonTimerText.text = string.Empty;

            // The child views need this panel as their parent, so they are initialized after
            // base.Init.
            mainMenuMercenaryView.Init(mainMenuMercenaryView.name, this);
            mainMenuAnimationsView.Init(mainMenuAnimationsView.name, this);

            if (!ConfigManager.Config.SupplyGameModeEnabled)
            {
                supplyGameModePlayButton.gameObject.SetActive(false);
            }

            if (!ConfigManager.Config.SurvivalGameModeEnabled)
            {
                survivalGameModePlayButton.gameObject.SetActive(false);
            }

            if (ConfigManager.Config.QuestsEnabled)
            {
                questPanelView.Init(questPanelView.name, this);
            }
        }

        public override void Enable(bool recursively = true)
        {
            // The base is always called with false whatever the argument, so child views are not
            // touched and only the three mode buttons are switched.
            base.Enable(false);

            supplyGameModePlayButton.interactable = true;
            survivalGameModePlayButton.interactable = true;
            observerButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(false);

            supplyGameModePlayButton.interactable = false;
            survivalGameModePlayButton.interactable = false;
            observerButton.interactable = false;
        }

        /// <summary>
        /// Both handlers remove both subscriptions, so whichever event fires first detaches the
        /// panel from the view.
        /// </summary>
        private void ShowMercenarySelectionPanel()
        {
            MercenarySelectionPanelView view = UIManager.ShowMercenarySelectionPanel();
            view.Closed += MercenarySelectionPanelViewOnClosed;
            view.Accepted += MercenarySelectionPanelViewOnAccepted;
        }

        private void MercenarySelectionPanelViewOnClosed(MercenarySelectionPanelView source)
        {
            source.Closed -= MercenarySelectionPanelViewOnClosed;
            source.Accepted -= MercenarySelectionPanelViewOnAccepted;
        }

        private void MercenarySelectionPanelViewOnAccepted(MercenarySelectionPanelView source)
        {
            source.Closed -= MercenarySelectionPanelViewOnClosed;
            source.Accepted -= MercenarySelectionPanelViewOnAccepted;

            // Starts a game in the mode last stored in selectedGameMode, as a Player.
            OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(selectedGameMode, GameUserMode.Player));
        }

        [UsedImplicitly]
        public void SettingButtonClick()
        {
            // A new settings panel is made on the Foreground canvas on each click.
            UnityObjectUtils.InstantiateGameObjectWithComponent<SettingPanelView>(settingPanelPrefabGameObject, "SettingPanelView", UIManager.GetCanvas(UILayer.Foreground), false);
        }

        [UsedImplicitly]
        public void SupplyGameModePlayButtonClick()
        {
            // Clicks are ignored while the panel is inactive or before the app is bootstrapped.
            if (!Active)
            {
                return;
            }

            if (!OutpostApp.Instance.Bootstrapped)
            {
                return;
            }

            selectedGameMode = GameMode.Supply;
            OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(selectedGameMode, GameUserMode.Player));
        }

        [UsedImplicitly]
        public void SurvivalGameModePlayButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (!OutpostApp.Instance.Bootstrapped)
            {
                return;
            }

            selectedGameMode = GameMode.Survival;
            OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(selectedGameMode, GameUserMode.Player));
        }
        
        [UsedImplicitly]
        public void ObserverButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (!OutpostApp.Instance.Bootstrapped)
            {
                return;
            }
            
            // Observer mode always starts Survival as Observer and leaves selectedGameMode
            // unchanged.
            OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(GameMode.Survival, GameUserMode.Observer));
        }
    }
}
