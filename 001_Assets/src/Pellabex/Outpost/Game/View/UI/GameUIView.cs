/*
 * Builds and runs the in-match HUD. LateAwake registers the child views (minimap, observer, score,
 * controls, frag feed, quest panel) and hides them. Init picks the score view for the game mode
 * and subscribes to GameController state changes. Refresh then shows or hides each piece for the
 * current state and user mode. Short-lived panels (map deploy, countdown, result panels, event
 * warning and vote popups) are created from prefabs on UIManager canvas layers when asked for.
 * Init reads the GameController instance's arena, map, user mode and state, so that instance must
 * exist before Init runs; OnDestroy removes the state-change handler.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Pellabex.Outpost.Model.Game;
using Pellabex.Outpost.Utils;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameUIView : BaseUIView
    {
        /// <summary>
        /// Static cache of weapon render sprites keyed by weapon Id, shared by every GameUIView and
        /// kept across instances. LateAwake fills it.
        /// </summary>
        public static readonly Dictionary<string, Sprite> WeaponRenderSprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// Event name dispatched through EventManager just before GameController.Exit when the user
        /// accepts the exit popup.
        /// </summary>
        public const string EventExit = "GameUIView.Exit";

        [SerializeField]
        private Button exitButton;

        [SerializeField]
        private MinimapView minimapView;
        public MinimapView MinimapView { get { return minimapView; } }

        [SerializeField]
        private ObserverView observerView;
        public ObserverView ObserverView { get { return observerView; } }

        [SerializeField]
        private SupplyScoreView supplyScoreView;
        public SupplyScoreView SupplyScoreView { get { return supplyScoreView; } }

        [SerializeField]
        private SurvivalScoreView survivalScoreView;
        public SurvivalScoreView SurvivalScoreView { get { return survivalScoreView; } }

        [SerializeField]
        private ControlView controlView;
        public ControlView ControlView { get { return controlView; } }

        [SerializeField]
        private FragView fragView;
        public FragView FragView { get { return fragView; } }

        [SerializeField]
        private GameObject badConnectionIconGameObject;

        [SerializeField]
        private RectTransform entityStatusContainerRectTransform;
        public RectTransform EntityStatusContainerRectTransform { get { return entityStatusContainerRectTransform; } }
        [SerializeField]
        private RectTransform mercenaryStatusContainerRectTransform;
        public RectTransform MercenaryStatusContainerRectTransform { get { return mercenaryStatusContainerRectTransform; } }

        [SerializeField]
        private Canvas entityStatusContainerCanvas;
        [SerializeField]
        private Canvas mercenaryStatusContainerCanvas;

        [SerializeField]
        private GameObject interactionTimerPrefab;

        [SerializeField]
        private GameObject eventWarningPrefabGameObject;
        [SerializeField]
        private GameObject eventVotePopupPrefabGameObject;
        [SerializeField]
        private EventTimerView eventTimerView;

        /// <summary>
        /// Set in LateAwake, so it points at the view that ran LateAwake last.
        /// </summary>
        public static GameUIView Instance;

        private GameMode gameMode;

        /// <summary>
        /// The score view chosen by Init for the game mode: supply for Supply, survival for
        /// Survival and Tutorial, and null for any other mode.
        /// </summary>
        private BaseUIView scoreView;

        //Map deploy
        private MapDeployPanelView mapDeployPanelView;

        //Countdown
        private GameObject gameCountdownPrefabGameObject;

        private InteractionTimerView interactionTimerView;

        //Countdown
        private GameCountdownView gameCountdownView;

        public MapDeployPanelView MapDeployPanelView
        {
            get { return mapDeployPanelView; }
        }

        //Survive notification
        private GameObject surviveNotificationPrefabGameObject;

        private SurviveNotificationView surviveNotificationView;

        public EventTimerView EventTimerView
        {
            get { return eventTimerView; }
        }

        public QuestPanelEventView QuestPanelEventView
        {
            get { return questPanelEventView; }
        }

        [SerializeField]
        private QuestPanelEventView questPanelEventView;

        //GameResult
        private bool showingResultPanel;
        /// <summary>
        /// Holds at most one live vote popup. ShowEventVote destroys the previous one before
        /// creating another.
        /// </summary>
        private EventVotePopupView eventVotePopupView;

        /// <summary>
        /// Child views are hidden non-animated and recursively here, so nothing shows before
        /// Refresh decides what the state needs.
        /// </summary>
        protected override void LateAwake()
        {
            base.LateAwake();
            Instance = this;
            AddChildrenUIView(minimapView);
            AddChildrenUIView(observerView);

            AddChildrenUIView(survivalScoreView);
            AddChildrenUIView(controlView);
            AddChildrenUIView(fragView);
            AddChildrenUIView(questPanelEventView);

            minimapView.Hide(false, true);
            observerView.Hide(false, true);

            survivalScoreView.Hide(false, true);
            controlView.Hide(false, true);
            fragView.Hide(false, true);
            questPanelEventView.Hide(false, true);

            // Uses whatever gameMode holds when LateAwake runs. supplyScoreView is only registered
            // as a child when that value is Supply.
            if (gameMode == GameMode.Supply)
            {
                AddChildrenUIView(supplyScoreView);
                supplyScoreView.Hide(false, true);
            }

            survivalScoreView.InitShrinkCompass();

            //Countdown
            gameCountdownPrefabGameObject =
                UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Game/GameCountdown");
            // The countdown view is created once, inactive, on the Middlegroud canvas, and reused
            // by every ShowCountdown call.
            gameCountdownView =
                UnityObjectUtils.InstantiateGameObjectWithComponent<GameCountdownView>(gameCountdownPrefabGameObject,
                    nameof(GameCountdownView),
                    UIManager.GetCanvas(UILayer.Middlegroud));
            gameCountdownView.gameObject.SetActive(false);

            // The survive notification view only exists when the tutorial is not complete at this
            // point, and ShowSurviveNotification checks for that.
            if (!AppUser.Instance.TutorialComplete)
            {
                //Survive notification
                surviveNotificationPrefabGameObject =
                    UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Game/SurviveNotification");
                surviveNotificationView =
                    UnityObjectUtils.InstantiateGameObjectWithComponent<SurviveNotificationView>(
                        surviveNotificationPrefabGameObject,
                        nameof(SurviveNotificationView),
                        UIManager.GetCanvas(UILayer.Middlegroud));
                surviveNotificationView.gameObject.SetActive(false);
            }

            // Skips weapons with no PrefabId and weapon Ids already cached. Sprites that come back
            // null are not stored, so they are tried again on the next LateAwake.
            foreach (var weapon in ConfigManager.ConfigModel.Weapons)
            {
                if (string.IsNullOrEmpty(weapon.PrefabId))
                {
                    continue;
                }

                if (WeaponRenderSprites.ContainsKey(weapon.Id))
                {
                    continue;
                }

                Sprite sprite = WeaponsPathUtils.WeaponRenderSprite(weapon.PrefabId);

                if (sprite != null)
                {
                    WeaponRenderSprites.Add(weapon.Id, sprite);
                }
            }

            UIManager.InitVignette();

            // Sets the None layout, which hides everything, until Init supplies the real state.
            Refresh(GameControllerState.None);
        }

        /// <summary>
        /// Sets up the mode-specific score view, initialises the minimap and quest panel from
        /// GameController data, then subscribes to state changes. The layout is applied at once for
        /// the current state rather than waiting for the next change.
        /// </summary>
        public void Init(string id, BaseUIView parent, GameMode gameMode)
        {
            base.Init(id, parent);
            this.gameMode = gameMode;

            switch (this.gameMode)
            {
                case GameMode.Supply:
                    scoreView = supplyScoreView;
                    survivalScoreView.gameObject.SetActive(false);
                    break;
                case GameMode.Survival:
                    scoreView = survivalScoreView;
                    supplyScoreView.gameObject.SetActive(false);
                    break;
                case GameMode.Tutorial:
                    scoreView = survivalScoreView;
                    supplyScoreView.gameObject.SetActive(false);
                    break;
                // Unknown modes leave scoreView null and hide both score views. Of the Refresh
                // cases, only None and Initial check scoreView for null.
                default:
                    survivalScoreView.gameObject.SetActive(false);
                    supplyScoreView.gameObject.SetActive(false);
                    break;
            }

            // Cleared on every Init so a new match can show the survival result panel again.
            showingResultPanel = false;

            minimapView.Init(minimapView.gameObject.name, this, GameController.Instance.CMArena,
                GameController.Instance.GameMap);

            questPanelEventView.Init(questPanelEventView.gameObject.name, this,
                GameController.Instance.GameUserMode);

            // Paired with the unsubscribe in OnDestroy.
            GameController.Instance.StateChanged += GameControllerOnStateChanged;
            Refresh(GameController.Instance.State);
        }

        public void SetAutoaimFill(float fill, Color color)
        {
            ControlView.SetAutoaimFill(fill, color);
        }

        //GameController events
        private void GameControllerOnStateChanged(GameController gameController, GameControllerState state)
        {
            // Reads GameController.Instance.State rather than the state argument passed by the
            // event.
            Refresh(GameController.Instance.State);
        }

        /// <summary>
        /// Also turns this view's canvas on or off, beyond the base show and hide.
        /// </summary>
        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);
            EnableCanvas();
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);
            DisableCanvas();
        }

        //Refresh
        public void Refresh(GameControllerState state)
        {
            // Each case sets the full visibility of every HUD part, so the layout depends only on
            // the state and the user mode, not on the previous state.
            GameUserMode gameUserMode = GameController.Instance.GameUserMode;
            bool isPlayer = gameUserMode == GameUserMode.Player;
            switch (state)
            {
                case GameControllerState.None:
                    HideMapDeployPanel();
                    HideExitButton();

                    minimapView.Hide(false, true);
                    observerView.Hide(false, false);

                    // scoreView is null when Init has not run yet (the call from LateAwake) or
                    // when the mode matched no case in Init, so both score views are hidden.
                    if (scoreView != null)
                    {
                        scoreView.Hide(false, true);
                    }
                    else
                    {
                        supplyScoreView.Hide(false, true);
                        survivalScoreView.Hide(false, true);
                    }

                    controlView.Hide(false, true);
                    fragView.Hide(false, true);
                    HideEntityStatusView();
                    questPanelEventView.Hide(false, true);
                    break;
                case GameControllerState.Initial:
                    HideMapDeployPanel();
                    // Initial, Matchmaking and Matched show the exit button for any user mode
                    // other than Player.
                    exitButton.gameObject.SetActive(!isPlayer);

                    minimapView.Hide(false, true);
                    observerView.Hide(false, false);

                    if (scoreView != null)
                    {
                        scoreView.Hide(false, true);
                    }
                    else
                    {
                        supplyScoreView.Hide(false, true);
                        survivalScoreView.Hide(false, true);
                    }

                    controlView.Hide(false, true);
                    fragView.Hide(false, true);
                    questPanelEventView.Hide(false, true);
                    ShowEntityStatusView();

                    break;
                case GameControllerState.Matchmaking:
                    HideMapDeployPanel();
                    exitButton.gameObject.SetActive(!isPlayer);

                    minimapView.Hide(false, true);
                    observerView.Hide(false, false);

                    scoreView.Hide(false, true);

                    controlView.Hide(false, true);
                    fragView.Hide(false, true);
                    ShowEntityStatusView();
                    questPanelEventView.Hide(false, true);
                    break;
                case GameControllerState.Matched:
                    exitButton.gameObject.SetActive(!isPlayer);

                    minimapView.Hide(false, true);

                    // Non-players get the observer view with its bet panel. Players get the map
                    // deploy panel for the current arena and map instead.
                    if (!isPlayer)
                    {
                        observerView.Show(false, true);
                        observerView.ShowBetPanel();
                    }
                    else
                    {
                        ShowMapDeployPanel(GameController.Instance.CMArena.Id, GameController.Instance.GameMap);
                        observerView.Hide(false, false);
                    }

                    scoreView.Hide(false, true);

                    // A player sees the control view with weapon, special weapon, secondary
                    // joystick, autoaim fill, fall speed-up and exit-vehicle controls hidden.
                    // Whatever else the control view holds stays visible.
                    if (isPlayer)
                    {
                        controlView.Show(false, true);
                        controlView.HideWeapon();
                        controlView.HideSpecialWeaponButtonView();
                        controlView.HideSecondaryJoystick();
                        controlView.HideAutoaimFill();
                        controlView.HideFallSpeedUpButton();
                        controlView.HideExitVehicleButton();
                    }
                    else
                    {
                        controlView.Hide(false, true);
                    }

                    fragView.Hide(false, true);

                    questPanelEventView.Hide(false, true);
                    ShowEntityStatusView();
                    break;
                case GameControllerState.Cancelled:
                    HideMapDeployPanel();
                    HideExitButton();

                    minimapView.Hide(false, true);
                    observerView.Hide(false, true);
                    scoreView.Hide(false, true);
                    controlView.HideAll();
                    fragView.Hide(false, true);
                    questPanelEventView.Hide(false, true);
                    HideEntityStatusView();
                    break;
                case GameControllerState.Started:
                    // Once started, the exit button is shown only to observers.
                    exitButton.gameObject.SetActive(gameUserMode == GameUserMode.Observer);

                    minimapView.Show(false, true);
                    fragView.Show(false, true);

                    questPanelEventView.Show(false, true);

                    // The observer view is shown non-recursively and the bet panel from the
                    // Matched state is hidden.
                    if (gameUserMode == GameUserMode.Observer)
                    {
                        observerView.Show(false, false);
                        observerView.HideBetPanel();
                    }

                    scoreView.Show(false, true);

                    if (gameUserMode == GameUserMode.Player)
                    {
                        HideMapDeployPanel();

                        // A grounded mercenary gets the full combat set: weapon, both joysticks,
                        // autoaim fill, and the special weapon button once the tutorial is
                        // complete. Otherwise, including when there is no mercenary, only the
                        // primary joystick and the fall speed-up button are shown.
                        if (GameController.Instance.UserMercenary != null &&
                            GameController.Instance.UserMercenary.Grounded)
                        {
                            controlView.Show(false, true);
                            if (GameController.Instance.UserMercenary != null)
                            {
                                controlView.ShowWeapon();
                                controlView.SetWeapon(GameController.Instance.UserMercenary.Weapon.CmWeapon);
                            }
                            else
                            {
                                controlView.HideWeapon();
                            }

                            controlView.ShowJoystick();
                            controlView.ShowSecondaryJoystick();

                            controlView.ShowAutoaimFill();

                            if (!Outpost.Model.AppUser.Instance.TutorialComplete)
                            {
                                controlView.HideSpecialWeaponButtonView();
                            }
                            else
                            {
                                controlView.ShowSpecialWeaponButtonView();
                            }

                            controlView.HideFallSpeedUpButton();
                            controlView.HideExitVehicleButton();
                        }
                        else
                        {
                            controlView.Show(false, true);
                            if (GameController.Instance.UserMercenary != null)
                            {
                                controlView.ShowWeapon();
                                controlView.SetWeapon(GameController.Instance.UserMercenary.Weapon.CmWeapon);
                            }
                            else
                            {
                                controlView.HideWeapon();
                            }

                            controlView.ShowJoystick();
                            controlView.HideSecondaryJoystick();
                            controlView.HideAutoaimFill();
                            controlView.HideSpecialWeaponButtonView();
                            controlView.ShowFallSpeedUpButton();
                        }
                    }
                    else
                    {
                        controlView.Hide(false, true);

                        // Once the survival result panel has been shown, the frag feed, minimap
                        // and score view shown above are hidden again for non-players.
                        if (!showingResultPanel)
                        {
                            fragView.Show(false, true);
                        }
                        else
                        {
                            fragView.Hide(false, true);
                            minimapView.Hide(false, true);
                            scoreView.Hide(false, true);
                        }
                    }

                    break;
                case GameControllerState.Finished:
                    HideMapDeployPanel();
                    HideExitButton();
                    minimapView.Hide(false, true);

                    observerView.Hide(false, true);
                    scoreView.Hide(false, true);
                    controlView.HideAll();
                    fragView.Hide(false, true);
                    // Finished hides everything except the quest panel, which is shown.
                    questPanelEventView.Show(false, true);

                    HideEntityStatusView();
                    break;
                case GameControllerState.Destroyed:
                    HideMapDeployPanel();
                    HideExitButton();
                    minimapView.Hide(false, true);
                    observerView.Hide(false, true);

                    scoreView.Hide(false, true);

                    controlView.HideAll();
                    fragView.Hide(false, true);
                    questPanelEventView.Hide(false, true);
                    HideEntityStatusView();
                    break;
            }
        }

        public void ShowExitButton()
        {
            exitButton.gameObject.SetActive(true);
        }

        public void HideExitButton()
        {
            exitButton.gameObject.SetActive(false);
        }

        public void SetSupplyLeftScore(uint score, float fill)
        {
            supplyScoreView.SetLeftScore(score, fill);
        }

        public void SetSupplyRightScore(uint score, float fill)
        {
            supplyScoreView.SetRightScore(score, fill);
        }

        public void SetSurvivalScore(uint frags, uint survival)
        {
            survivalScoreView.SetScore(frags, survival);
        }

        public void AddFragView(Mercenary mercenary0, Mercenary mercenary1)
        {
            fragView.AddFrag(mercenary0.Name, mercenary1.Name, GameController.Instance.IsUserMercenaryTeam(mercenary0.TeamIndex));
        }

        /// <summary>
        /// Loads and instantiates a new panel on the Foreground canvas on each call. The field
        /// keeps the latest one, which HideMapDeployPanel destroys.
        /// </summary>
        public MapDeployPanelView ShowMapDeployPanel(string arenaId, Map map)
        {
            GameObject mapDeployPanelPrefabGameObject =
                UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/BattleUI/SurvivalMode/PanelMapDeploy");
            mapDeployPanelView =
                UnityObjectUtils.InstantiateGameObjectWithComponent<MapDeployPanelView>(
                    mapDeployPanelPrefabGameObject, nameof(MapDeployPanelView),
                    UIManager.GetCanvas(UILayer.Foreground));
            CMArena arena = ConfigManager.ConfigModel.GetArenaById(arenaId);
            mapDeployPanelView.Init(mapDeployPanelView.gameObject.name, null, arena, map);

            return mapDeployPanelView;
        }

        public void HideMapDeployPanel()
        {
            // Safe to call repeatedly: after the first call the field is null and later calls
            // return early.
            if (mapDeployPanelView == null)
            {
                return;
            }

            mapDeployPanelView.SafeDestroy();
            mapDeployPanelView = null;
        }

        public GameCountdownView ShowCountdown(uint countdownTime, string localeId, bool autoDestroy)
        {
            // Returns null if LateAwake has not created the countdown view yet. Otherwise the same
            // view is re-initialised with the new time and locale id.
            if (gameCountdownView == null)
            {
                return null;
            }

            gameCountdownView.Init(gameCountdownView.name, null, countdownTime, localeId, autoDestroy, true);
            return gameCountdownView;
        }

        public void ShowSurviveNotification()
        {
            // The notification only exists when LateAwake ran with the tutorial incomplete, so
            // both checks are needed.
            if (AppUser.Instance.TutorialComplete)
            {
                return;
            }

            if (surviveNotificationView == null)
            {
                return;
            }

            surviveNotificationView.Init();
        }

        /// <summary>
        /// Toggles only the canvases' enabled flags, so the status objects under the containers
        /// stay active while hidden.
        /// </summary>
        public void ShowEntityStatusView()
        {
            entityStatusContainerCanvas.enabled = true;
            mercenaryStatusContainerCanvas.enabled = true;
        }

        public void HideEntityStatusView()
        {
            entityStatusContainerCanvas.enabled = false;
            mercenaryStatusContainerCanvas.enabled = false;
        }

        /// <summary>
        /// No guard here: every call creates another result panel on the Foreground canvas.
        /// </summary>
        public GameResultPanelView ShowGameResultPanel(GameResultPanelData gameResultPanelData, bool enableWatchButton)
        {
            GameObject gameResultPanelPrefabGameObject =
                UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/BattleUI/Universal/PanelGameResult");
            GameResultPanelView gameResultPanelView =
                UnityObjectUtils.InstantiateGameObjectWithComponent<GameResultPanelView>(
                    gameResultPanelPrefabGameObject, nameof(GameResultPanelView),
                    UIManager.GetCanvas(UILayer.Foreground));
            gameResultPanelView.Init(gameResultPanelView.name, null, gameResultPanelData, enableWatchButton);

            return gameResultPanelView;
        }

        public NewSurvivalGameResultPanelView ShowSurvivalGameResultPanel(GameResultPanelData gameResultPanelData)
        {
            // Only one survival result panel per Init. Later calls return null until Init clears
            // the flag.
            if (showingResultPanel)
            {
                return null;
            }

            GameObject gameResultPanelPrefabGameObject =
                UnityObjectUtils.LoadPrefab<GameObject>(
                    "Prefabs/BattleUI/SurvivalMode/PanelSurvivalGameResult");

            NewSurvivalGameResultPanelView gameResultPanelView =
                UnityObjectUtils.InstantiateGameObjectWithComponent<NewSurvivalGameResultPanelView>(
                    gameResultPanelPrefabGameObject, nameof(NewSurvivalGameResultPanelView),
                    UIManager.GetCanvas(UILayer.Foreground));

            gameResultPanelView.Init(gameResultPanelView.name, null, gameResultPanelData);
            // Also read by Refresh in the Started state to keep the frag feed, minimap and score
            // view hidden for non-players.
            showingResultPanel = true;
            return gameResultPanelView;
        }

        /// <summary>
        /// Shows the shared countdown with the "shrink_warning" locale id and autoDestroy false, so
        /// the view is kept for reuse.
        /// </summary>
        public void ShowShrinkWarning(uint countdownTime, Vector3 shrinkAreaPosition, float radius)
        {
            ShowCountdown(countdownTime, "shrink_warning", false);
        }

        /// <summary>
        /// Creates a new warning from the serialized prefab on each call. Hiding goes through
        /// EventWarningView.Instance, not through a reference kept here.
        /// </summary>
        public void ShowEventWarning(CMEvent cMEvent)
        {
            EventWarningView eventWarningView =
                UnityObjectUtils.InstantiateGameObjectWithComponent<EventWarningView>(eventWarningPrefabGameObject,
                    nameof(EventWarningView),
                    UIManager.GetCanvas(UILayer.Foreground));
            eventWarningView.Init(eventWarningView.name, null, cMEvent);
        }

        public void HideEventWarning()
        {
            if (EventWarningView.Instance == null)
            {
                return;
            }

            // Only the view held in EventWarningView.Instance is animated out.
            EventWarningView.Instance.AnimateOut();
        }

        public void ShowEventVote(Mercenary mercenary0, Mercenary mercenary1)
        {
            // Replaces any existing popup, so repeated calls never leave two vote popups on
            // screen.
            if (eventVotePopupView != null)
            {
                Destroy(eventVotePopupView.gameObject);
            }

            eventVotePopupView =
                UnityObjectUtils.InstantiateGameObjectWithComponent<EventVotePopupView>(
                    eventVotePopupPrefabGameObject,
                    nameof(EventVotePopupView),
                    UIManager.GetCanvas(UILayer.Foreground));
            eventVotePopupView.Init(eventVotePopupView.name, null, mercenary0, mercenary1);
        }

        public void UpdateEventVoteCount(int voteCount0, int voteCount1)
        {
            // A no-op when no popup exists. Unity's null check also reports a popup destroyed by
            // HideEventVote as null once its destruction has taken effect.
            if (eventVotePopupView != null)
            {
                eventVotePopupView.UpdateVoteCount(voteCount0, voteCount1);
            }
        }

        public void HideEventVote()
        {
            // The field is not cleared. Later checks rely on Unity reporting the destroyed object
            // as null.
            if (eventVotePopupView != null)
            {
                Destroy(eventVotePopupView.gameObject);
            }
        }

        public void ShowDropAlertCompass(float duration, Vector2 dropAreaPosition, int dropAlertId)
        {
            // The compass methods below forward to survivalScoreView whatever the game mode.
            // dropAlertId is the key that HideDropAlertCompass uses to remove a particular alert.
            survivalScoreView.ShowDropAlertCompass(duration, dropAreaPosition, dropAlertId);
        }

        public void HideDropAlertCompass(int dropAlertId)
        {
            survivalScoreView.HideDropAlertCompass(dropAlertId);
        }

        public void ShowTeamMateCompass(MercenaryView mercenaryView)
        {
            survivalScoreView.ShowTeamMateCompass(mercenaryView);
        }

        public void HideTeamMateCompass()
        {
            survivalScoreView.HideTeamMateCompass();
        }

        public void ShowBadConnection()
        {
            // The icon is only shown when bad-connection reporting is enabled on TatamiClient.
            // Hiding it has no such check.
            if (!TatamiClient.BadConnectionEnabled)
            {
                return;
            }

            badConnectionIconGameObject.SetActive(true);
        }

        public void HideBadConnection()
        {
            badConnectionIconGameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stops GameController from calling Refresh on a destroyed view.
            GameController.Instance.StateChanged -= GameControllerOnStateChanged;
        }

        private static void ExitPopupViewOnOptionSelected(uint optionIndex)
        {
            // Index 1, counted from zero, is the second option, option_accept, in the array built
            // in ExitButtonClick. The cancel option does nothing.
            if (optionIndex == 1u)
            {
                EventManager.Dispatch(null, EventExit);
                GameController.Instance.Exit();
            }
        }

        [UsedImplicitly]
        public void ExitButtonClick()
        {
            // Clicks are ignored while the view is not active.
            if (!Active)
            {
                return;
            }

            UIManager.ShowPopup("exit_game_title".ToLocale(), "exit_game_body".ToLocale(),
                new[] {"option_cancel".ToLocale(), "option_accept".ToLocale()}, null, ExitPopupViewOnOptionSelected);
            // The disable overlay is first hidden, then shown on the Foreground layer with the
            // popup.
            UIManager.HideDisableOverlay();
            UIManager.ShowDisableOverlay(UILayer.Foreground, 0);
        }
    }
}
