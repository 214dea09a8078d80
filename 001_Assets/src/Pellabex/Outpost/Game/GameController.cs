using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Pellabex.Outpost.Analytics;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.Input;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.Pooling;
using Pellabex.Outpost.Tutorial;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Reflection;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Utils;
using UnityEngine;
using Component = UnityEngine.Component;
using Debug = UnityEngine.Debug;
using EventManager = Pellabex.Parzival.Event.EventManager;
using GameMode = Pellabex.Senso.Model.GameMode;
using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Pellabex.Outpost.Game {
    /// <summary>
    /// Drives one game scene. It sets up networking or the tutorial, routes server messages to
    /// their processors, turns input into fire and movement, steps the local simulation at the
    /// server frequency, and tears everything down on destroy.
    /// </summary>
    public class GameController : MonoBehaviour {
        /// <summary>
        /// The instance reference.
        /// </summary>
        public static GameController Instance;

        /// <summary>
        /// The amount of times the game has been played.
        /// </summary>
        public static int GameStartCount;

        /// <summary>
        /// The event constants.
        /// </summary>
        public const string EventGamePause = "GameController.GamePause";

        public const string EventGameQuit = "GameController.GameQuit";

        /// <summary>
        /// Dispatched by Replay, with the alive mercenary count and team 0's kill count as data.
        /// </summary>
        public const string EventPlayAgain = "GameController.PlayAgain";

        /// <summary>
        /// The important references (the game view, the game UI view and the game input manager).
        /// </summary>
        [SerializeField]
        private GameView gameView;

        [SerializeField]
        private GameUIView gameUIView;

        [SerializeField]
        private GameInputManager gameInputManager;

        /// <summary>
        /// The matchmaking manager, a handler for the matchmaking process.
        /// </summary>
        private MatchmakingManager matchmakingManager;

        /// <summary>
        /// Whether a mercenary is deploying or not.
        /// </summary>
        public bool Deploying;

        /// <summary>
        /// Whether the input fire update message should be send or not (for shields).
        /// </summary>
        public bool SendInputFireUpdateMessage;

        /// <summary>
        /// Whether the fire button is in the mode where the weapon is continuously fired or not.
        /// </summary>
        private bool continuousFire;

        /// <summary>
        /// A delegate specifically for message processing.
        /// </summary>
        private MessageProcessor messageProcessor;

        /// <summary>
        /// The target frame rate.
        /// </summary>
        private float targetDeltaTime;

        /// <summary>
        /// The remaining time for the target frame rate.
        /// </summary>
        private float remainingTime;

        /// <summary>
        /// The time in seconds, used as the charging time for the autoaim.
        /// </summary>
        private float autoaimChargeTime;

        /// <summary>
        /// The autoaim charge timer.
        /// </summary>
        private float autoaimCharge;

        /// <summary>
        /// The autoaim warning timer, for when the user tried an autoaim before the weapon was charged.
        /// </summary>
        private float autoaimWarningTime;

        /// <summary>
        /// The last visible tile area position.
        /// </summary>
        private Vector3 lastVisibleTileAreaPosition;

        /// <summary>
        /// The game start time (UTC).
        /// </summary>
        private DateTime gameStartTimeUtc;

        /// <summary>
        /// The timer id and world position required for when the user wants to repeatedly fire the weapon.
        /// </summary>
        private const string FireTimerId = "FireTimer";
        /// <summary>
        /// Only pointer Drag updates this value. The continuous fire timer aims every repeat shot
        /// at it.
        /// </summary>
        private Vector3 pointerUpdateWorldPosition;

        /// <summary>
        /// The timer id and world position for when the user is using the joystick fire and wants to repeatedly fire the weapon.
        /// </summary>
        private const string JoystickFireTimerId = "JoystickFireTimer";

        #region GameController: Observer parameters

        /// <summary>
        /// The map dragging boolean.
        /// </summary>
        private bool mapDragging;

        /// <summary>
        /// The map dragging mouse position.
        /// </summary>
        private Vector3 mapDraggingMousePosition;

        /// <summary>
        /// The map dragging target position.
        /// </summary>
        private Vector3 mapDraggingCameraTargetPosition;

        /// <summary>
        /// The camera followed mercenary.
        /// </summary>
        private Mercenary cameraFollowedMercenary;

        /// <summary>
        /// The delay before fire coroutine.
        /// </summary>
        private Coroutine delayBeforeContinuousFireCoroutine;

        #endregion

        #region GameController: Message Processors

        /// <summary>
        /// Maps each server message code to its handler. Codes missing from this map are dropped by
        /// TatamiClientOnMessageReceived. A code may appear only once, because a duplicate key
        /// throws while the static initializer runs.
        /// </summary>
        private static readonly Dictionary<ServerMessageCode, MessageProcessor> messageProcessorMap = new Dictionary<ServerMessageCode, MessageProcessor> {
            {ServerMessageCode.TCPFallback, GameMessageProcessor.ProcessTCPFallbackMessage},
            {ServerMessageCode.Cancel, GameMessageProcessor.ProcessCancelMessage},
            {ServerMessageCode.MatchmakingComplete, GameMessageProcessor.ProcessMatchmakingCompleteMessage},
            {ServerMessageCode.GameStart, GameMessageProcessor.ProcessGameStartMessage},
            {ServerMessageCode.GameResume, GameMessageProcessor.ProcessGameResumeMessage},
            {ServerMessageCode.SupplyTeamItemCountUpdate, GameMessageProcessor.ProcessSupplyTeamItemCountMessage},
            {ServerMessageCode.SupplyVictoryTimerStart, GameMessageProcessor.ProcessSupplyVictoryTimerStartMessage},
            {ServerMessageCode.SupplyVictoryTimerStop, GameMessageProcessor.ProcessSupplyVictoryTimerStopMessage},
            {ServerMessageCode.GameResult, GameMessageProcessor.ProcessGameResultMessage},
            {ServerMessageCode.GameEnd, GameMessageProcessor.ProcessGameEndMessage},
            {ServerMessageCode.BetResult, GameMessageProcessor.ProcessBetResultMessage},
            {ServerMessageCode.InitialItemsDeployed, GameMessageProcessor.ProcessInitialItemsDeployedMessage},
            {ServerMessageCode.EventStart, GameMessageProcessor.ProcessEventStartMessage},
            {ServerMessageCode.EventEnd, GameMessageProcessor.ProcessEventEndMessage},
            {ServerMessageCode.EventWarning, GameMessageProcessor.ProcessEventWarningMessage},
            {ServerMessageCode.ActivateEvents, GameMessageProcessor.ProcessActivateEventMessage},
            {ServerMessageCode.TileDestroyed, MapMessageProcessor.ProcessTileDestroyedMessage},
            {ServerMessageCode.TileRegenerated, MapMessageProcessor.ProcessTileRegeneratedMessage},
            {ServerMessageCode.MercenaryIn, MercenaryMessageProcessor.ProcessMercenaryInMessage},
            {ServerMessageCode.MercenaryOut, MercenaryMessageProcessor.ProcessMercenaryOutMessage},
            {ServerMessageCode.MercenaryUpdate, MercenaryMessageProcessor.ProcessMercenaryUpdateMessage},
            {ServerMessageCode.MercenaryDead, MercenaryMessageProcessor.ProcessMercenaryDeadMessage},
            {ServerMessageCode.MercenaryEffect, MercenaryMessageProcessor.ProcessMercenaryEffectTriggeredMessage},
            {ServerMessageCode.MercenarySetTeam, MercenaryMessageProcessor.ProcessMercenarySetTeamMessage},
            {ServerMessageCode.MercenaryRespawn, MercenaryMessageProcessor.ProcessMercenaryRespawnMessage},
            {ServerMessageCode.StartGuidingProjectile, MercenaryMessageProcessor.ProcessMercenaryStartGuidingProjectileMessage},
            {ServerMessageCode.StopGuidingProjectile, MercenaryMessageProcessor.ProcessMercenaryStopGuidingProjectileMessage},
            {ServerMessageCode.MercenaryFlareStatusChange, MercenaryMessageProcessor.ProcessMercenaryFlareStatusChangeMessage},
            {ServerMessageCode.DeploymentPosition, MercenaryMessageProcessor.ProcessMercenaryDeploymentPositionMessage},
            {ServerMessageCode.MercenaryResetAutoaim, MercenaryMessageProcessor.ProcessMercenaryResetAutoAimMessage},
            {ServerMessageCode.MercenaryGrounded, MercenaryMessageProcessor.ProcessMercenaryGroundedMessage},
            {ServerMessageCode.MercenaryEquipWeapon, MercenaryMessageProcessor.ProcessMercenaryEquipWeaponMessage},
            {ServerMessageCode.UserMercenaryInfo, MercenaryMessageProcessor.ProcessUserMercenaryInfoMessage},
            {ServerMessageCode.ProjectileIn, ProjectileMessageProcessor.ProcessProjectileInMessage},
            {ServerMessageCode.ProjectileOut, ProjectileMessageProcessor.ProcessProjectileOutMessage},
            {ServerMessageCode.ProjectileUpdate, ProjectileMessageProcessor.ProcessProjectileUpdateMessage},
            {ServerMessageCode.ProjectileImpact, ProjectileMessageProcessor.ProcessProjectileImpactMessage},
            {ServerMessageCode.ProjectileSetTarget, ProjectileMessageProcessor.ProcessProjectileSetTargetMessage},
            {ServerMessageCode.ItemIn, ItemMessageProcessor.ProcessItemInMessage},
            {ServerMessageCode.ItemOut, ItemMessageProcessor.ProcessItemOutMessage},
            {ServerMessageCode.ItemUpdate, ItemMessageProcessor.ProcessItemUpdateMessage},
            {ServerMessageCode.MercenaryItemCountUpdate, MercenaryMessageProcessor.ProcessMercenaryItemCountUpdateMessage},
            {ServerMessageCode.WeaponFire, WeaponMessageProcessor.ProcessWeaponFireMessage},
            {ServerMessageCode.WeaponIn, WeaponMessageProcessor.ProcessWeaponInMessage},
            {ServerMessageCode.WeaponOut, WeaponMessageProcessor.ProcessWeaponOutMessage},
            {ServerMessageCode.WeaponUpdate, WeaponMessageProcessor.ProcessWeaponUpdateMessage},
            {ServerMessageCode.WeaponSetTarget, WeaponMessageProcessor.ProcessWeaponSetTargetMessage},
            {ServerMessageCode.WeaponStartFiring, WeaponMessageProcessor.ProcessWeaponStartFiringMessage},
            {ServerMessageCode.WeaponStopFiring, WeaponMessageProcessor.ProcessWeaponStopFiringMessage},
            {ServerMessageCode.EntityVisibility, EntityMessageProcessor.ProcessEntityVisibilityMessage},
            {ServerMessageCode.EntityInteractionStart, EntityMessageProcessor.ProcessEntityInteractionStartMessage},
            {ServerMessageCode.EntityInteractionStop, EntityMessageProcessor.ProcessEntityInteractionStopMessage},
            {ServerMessageCode.ExplosionIn, EntityMessageProcessor.ProcessExplosionInMessage},
            {ServerMessageCode.ExplosionImpact, EntityMessageProcessor.ProcessExplosionImpactMessage},
            {ServerMessageCode.VehicleIn, VehicleMessageProcessor.ProcessVehicleInMessage},
            {ServerMessageCode.VehicleOut, VehicleMessageProcessor.ProcessVehicleOutMessage},
            {ServerMessageCode.VehicleUpdate, VehicleMessageProcessor.ProcessVehicleUpdateMessage},
            {ServerMessageCode.VehicleEnter, VehicleMessageProcessor.ProcessVehicleEnterMessage},
            {ServerMessageCode.VehicleExit, VehicleMessageProcessor.ProcessVehicleExitMessage},
            {ServerMessageCode.Chat, ObserverMessageProcessor.ProcessChatMessage},
            {ServerMessageCode.TeamBet, ObserverMessageProcessor.ProcessTeamBetMessage},
            {ServerMessageCode.ActivateDeathBet, ObserverMessageProcessor.ProcessActivateDeathBetMessge},
            {ServerMessageCode.DeathBet, ObserverMessageProcessor.ProcessDeathBetMessage},
            {ServerMessageCode.DeathBetResult, ObserverMessageProcessor.ProcessDeathBetResultMessage},
            {ServerMessageCode.ObserverCount, ObserverMessageProcessor.ProcessObserverCountMessage},
            {ServerMessageCode.EventVoteStart, ObserverMessageProcessor.ProcessEventVoteStartMessage},
            {ServerMessageCode.EventVoteEnd, ObserverMessageProcessor.ProcessEventVoteEndMessage},
            {ServerMessageCode.EventVoteCount, ObserverMessageProcessor.ProcessEventVoteCountMessage},
            {ServerMessageCode.ShrinkWarning, ShrinkMessageProcessor.ProcessShrinkWarningMessage},
            {ServerMessageCode.Shrink, ShrinkMessageProcessor.ProcessShrinkMessage},
            {ServerMessageCode.ShrinkImpact, ShrinkMessageProcessor.ProcessShrinkImpactMessage},
            {ServerMessageCode.CrateIn, CrateMessageProcessor.ProcessCrateInMessage},
            {ServerMessageCode.CrateOut, CrateMessageProcessor.ProcessCrateOutMessage},
            {ServerMessageCode.CrateUpdate, CrateMessageProcessor.ProcessCrateUpdateMessage},
            {ServerMessageCode.CrateEnergyUpdate, CrateMessageProcessor.ProcessCrateEnergyUpdateMessage},
            {ServerMessageCode.DropAlertIn, CrateMessageProcessor.ProcessDropAlertInMessage},
            {ServerMessageCode.DropAlertOut, CrateMessageProcessor.ProcessDropAlertOutMessage},
            {ServerMessageCode.QuestEvent, QuestMessageProcessor.ProcessQuestEventMessage},
        };

        /// <summary>
        /// Signature shared by every entry of messageProcessorMap. The controller passes itself
        /// along with its current game, game view and UI view.
        /// </summary>
        public delegate void MessageProcessor(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView);

        #endregion

        /// <summary>
        /// Raised by SetState after each real state change, once input and timers have been
        /// updated.
        /// </summary>
        public event StateChangedEventHandler StateChanged;
        public delegate void StateChangedEventHandler(GameController gameController, GameControllerState state);

        /// <summary>
        /// -1 means there is no user mercenary. Only Player mode takes an id from matchmaking, and
        /// the tutorial uses 0.
        /// </summary>
        public int UserMercenaryId { get; private set; } = -1;

        /// <summary>
        /// -1 means no drop alert is set. HasDropAlert tests for it and ClearDropAlert restores it.
        /// </summary>
        public int DropAlertEntityId { get; private set; } = -1;

        /// <summary>
        /// -1 means no mercenary is observed. StartObservingMercenary ignores -1, and
        /// StopObservingMercenary returns early on it.
        /// </summary>
        public int ObservedMercenaryId { get; private set; } = -1;

        /// <summary>
        /// The tatami client, used for network communications.
        /// </summary>
        public TatamiClient TatamiClient { get; private set; }

        /// <summary>
        /// The game input manager.
        /// </summary>
        public GameInputManager GameInputManager {
            get { return gameInputManager; }
        }

        /// <summary>
        /// The game mode.
        /// </summary>
        public GameMode GameMode { get; private set; }

        /// <summary>
        /// The game user mode.
        /// </summary>
        public GameUserMode GameUserMode { get; private set; }

        /// <summary>
        /// The game object.
        /// </summary>
        public Pellabex.Senso.Model.Game Game { get; private set; }

        /// <summary>
        /// The cm arena.
        /// </summary>
        public CMArena CMArena { get; private set; }

        /// <summary>
        /// The game map object with tiles, to be sent to the game object and used for collision detection (and to be sent to soloists).
        /// </summary>
        public Map GameMap { get; private set; }

        /// <summary>
        /// The game controller state.
        /// </summary>
        public GameControllerState State { get; private set; }

        /// <summary>
        /// Whether the game mode is a networked mode or not (multiplayer or soloist).
        /// </summary>
        public bool IsNetworked { get; private set; }

        /// <summary>
        /// The tutorial controller (if the game mode is the tutorial).
        /// </summary>
        public TutorialController TutorialController { get; private set; }

        /// <summary>
        /// The user mercenary.
        /// </summary>
        public Mercenary UserMercenary { get; private set; }

        /// <summary>
        /// Whether the user mercenary is set or not.
        /// </summary>
        public bool HasUserMercenary {
            get { return UserMercenary != null; }
        }

        /// <summary>
        /// The user team index.
        /// </summary>
        public int UserTeamIndex {
            // Returns -1 when there is no user mercenary.
            get { return UserMercenary?.TeamIndex ?? -1; }
        }

        /// <summary>
        /// The user driving vehicle.
        /// </summary>
        public Vehicle UserDrivingVehicle { get; private set; }

        /// <summary>
        /// Whether the user is driving a vehicle or not.
        /// </summary>
        public bool HasUserDrivingVehicle {
            get { return UserDrivingVehicle != null; }
        }

        /// <summary>
        /// Whether the special fire is active or not (when the user has activated the special weapon).
        /// </summary>
        public bool IsSpecialFireActive { get; private set; }

        /// <summary>
        /// Whether the death bet is active or not (only for observers).
        /// </summary>
        public bool IsDeathBetActive { get; private set; }

        /// <summary>
        /// Whether the event trigger is active or not (only for observers).
        /// </summary>
        public bool IsEventTriggerActive { get; private set; }

        /// <summary>
        /// The drop alert position.
        /// </summary>
        public Vector2 DropAlertPosition { get; private set; }

        /// <summary>
        /// Whether the drop alert is set or not.
        /// </summary>
        public bool HasDropAlert {
            get { return DropAlertEntityId != -1; }
        }

        /// <summary>
        /// The target item (used in the tutorial).
        /// </summary>
        public Item TargetItem { get; private set; }

        /// <summary>
        /// If there is a target item set or not.
        /// </summary>
        public bool HasTargetItem {
            get { return TargetItem != null; }
        }

        /// <summary>
        /// The observer bet team index.
        /// </summary>
        public byte BetTeamIndex { get; private set; }

        /// <summary>
        /// whether the game is in mirrored mode or not.
        /// </summary>
        public bool IsMirrored {
            // Mirroring applies only to a Supply match seen by a non-observer whose mercenary is
            // on team 0. The ProcessMirror methods act on it only once the state is Matched or
            // later.
            get { return GameMode == GameMode.Supply && GameUserMode != GameUserMode.Observer && HasUserMercenary && UserMercenary.TeamIndex == 0; }
        }

        /// <summary>
        /// The server update frequency.
        /// </summary>
        public int ServerUpdateFrequency { get; private set; }

        #region GameController: Unity Methods

        /// <summary>
        /// Awake method (only called when the GameScene is loaded).
        /// </summary>
        private void Awake() {
            // Instance always points at the most recently awakened controller.
            Instance = this;

            // Initial disables the input manager. It stays disabled through Matchmaking until the
            // match is found.
            SetState(GameControllerState.Initial);
            gameUIView.Hide(false, false);

            OutpostApp.Instance.Pause += OutpostAppPause;
            OutpostApp.Instance.Quit += OutpostAppQuit;

            // Init reads this scene's load data, so it waits for the scene change when the app has
            // no active scene yet.
            if (OutpostApp.Instance.ActiveScene == OutpostScene.None) {
                EventManager.Once("OutpostApp.SceneChange", OnAppSceneChange);
            } else {
                Init();
            }
        }

        private void OnAppSceneChange(object source, object data0, object data1) {
            Init();
        }

        /// <summary>
        /// Resets the autoaim.
        /// </summary>
        /// <param name="success"></param>
        /// <param name="time"></param>
        public void ResetAutoaim(bool success, float time) {
            // On success the bar restarts from empty and Update refills it over time seconds. On
            // failure the charge is left as it is and a red warning shows for 0.5 seconds.
            if (success) {
                autoaimCharge = 0f;
                autoaimChargeTime = time;
                gameUIView.SetAutoaimFill(autoaimCharge, Color.yellow);
            } else {
                gameUIView.SetAutoaimFill(autoaimCharge, Color.red);
                autoaimWarningTime = 0.5f;
            }
        }

        #endregion

        public static GameMode LastGameMode { get; private set; }

        public static GameUserMode LastGameUserMode { get; private set; }

        /// <summary>
        /// The initial process.
        /// </summary>
        private void Init() {
            // The cast throws InvalidCastException when the scene was loaded with any other scene
            // data type.
            GameSceneData gameSceneData = (GameSceneData) OutpostModel.LoadSceneData;

            GameMode = gameSceneData.GameMode;
            GameUserMode = gameSceneData.GameUserMode;

            // Kept in statics so the values outlive this controller once the scene is left.
            LastGameMode = GameMode;
            LastGameUserMode = GameUserMode;

            // Only Player and Observer get a loading panel here. Any other user mode skips it.
            switch (GameUserMode) {
                case GameUserMode.Player:
                    UIManager.ShowLoadingPanel(LocalisationManager.GetLocale("loading_game_player"), UILayer.Foreground, true, true);
                    break;

                case GameUserMode.Observer:
                    UIManager.ShowLoadingPanel(LocalisationManager.GetLocale("loading_game_observer"), UILayer.Foreground, true, false);
                    break;
            }

            // Initialise the input manager and register the events
            gameInputManager.ButtonUpdate += GameInputManagerOnButtonUpdate;
            gameInputManager.PointerUpdate += GameInputManagerOnPointerUpdate;
            gameInputManager.JoystickUpdate += GameInputManagerOnJoystickUpdate;
            gameInputManager.JoystickStartDrag += GameInputManagerOnJoystickStartDrag;
            gameInputManager.JoystickStopDrag += GameInputManagerOnJoystickStopDrag;
            gameInputManager.JoystickButtonTap += GameInputManagerOnJoystickButtonTap;
            // Every handler attached here is removed again in OnDestroy, so a new one has to be
            // removed there as well.
            gameInputManager.Init(GameMode, GameUserMode);

            // Create the tatami client (if the game mode is a network mode)
            if (GameMode != GameMode.Tutorial) {
                // Every mode but the tutorial talks to a server. TatamiClient stays null in the
                // tutorial, which is why each send below is guarded by IsNetworked.
                IsNetworked = true;
                TatamiClient = new TatamiClient();
                // These subscriptions are undone in OnDestroy, which also disposes the client.
                TatamiClient.Error += TatamiClientOnError;
                TatamiClient.Disconnected += TatamiClientOnDisconnected;
                TatamiClient.MessageReceived += TatamiClientOnMessageReceived;
                TatamiClient.MessageBatchStarted += TatamiClientOnMessageBatchStarted;
                TatamiClient.MessageBatchFinished += TatamiClientOnMessageBatchFinished;
                TatamiClient.HighLatencyStarted += TatamiClientOnHighLatencyStarted;
                TatamiClient.HighLatencyFinished += TatamiClientOnHighLatencyFinished;
                // Create the matchmaking manager
                matchmakingManager = new MatchmakingManager();
                matchmakingManager.MatchmakingError += MatchmakingManagerOnMatchmakingError;
                matchmakingManager.MatchmakingComplete += MatchmakingManagerOnMatchmakingComplete;

                // The level scene loads at the end of this frame. Matchmaking only starts after it
                // has loaded, in GameViewOnSceneLoaded.
                VfxPoolContainer.WarmUpShaders();
                CoroutineManager.Instance.StartCoroutine(DelayLoadLevelScene());
            }
            // If the game mode is the tutorial, then set the game config
            else {
                IsNetworked = false;
                InitTutorial();
            }

            // Retrieve configurations
            ServerUpdateFrequency = ConfigManager.Config.ServerUpdateFrequency;
            continuousFire = ConfigManager.Config.ContinuousFire;
            // One simulation step per server tick, so a frequency of 20 gives a 0.05 second step.
            // A frequency of 0 makes this infinity, and LateUpdate then never steps.
            targetDeltaTime = 1f / ServerUpdateFrequency;

            // Set the initial state for the autoaim bar
            autoaimCharge = 1f;
            // The bar starts full, so the first autoaim tap is accepted at once.
            gameUIView.SetAutoaimFill(autoaimCharge, Color.green);
            gameUIView.Show(false, false);

            // Both paths pass through Matchmaking. The tutorial jumps to Started once its map has
            // loaded.
            SetState(GameControllerState.Matchmaking);
            UIManager.HideSplashScreen();
        }

        /// <summary>
        /// Every networked mode loads the sandy_beach arena with the Survival scenes here. The
        /// match's own arena arrives later with the matchmaking config.
        /// </summary>
        private IEnumerator DelayLoadLevelScene() {
            yield return new WaitForEndOfFrame();
            gameView.SceneLoaded += GameViewOnSceneLoaded;
            gameView.SetArena(ConfigManager.ConfigModel.GetArenaById("sandy_beach"));
            gameView.LoadScenes(GameMode.Survival);
        }

        private void GameViewOnSceneLoaded(GameView source) {
            // Unsubscribing first means a later SceneLoaded from the same view cannot start
            // matchmaking a second time.
            source.SceneLoaded -= GameViewOnSceneLoaded;
            StartCoroutine(StartMatchmakingAndPooling());
        }

        /// <summary>
        /// Started on this MonoBehaviour, so Unity stops it if the controller is destroyed part-way
        /// through.
        /// </summary>
        private IEnumerator StartMatchmakingAndPooling() {
            // Initialise the matchmaking, this will result in a matchmaking or bot request message (it will result in a splash screen in tournament mode)
            yield return new WaitForEndOfFrame();
            // Matchmaking starts before bits gathering and pooling, so both of those run while a
            // match is being found.
            matchmakingManager.Init(GameMode, GameUserMode);

            // It will up the pooling process to wait for the game to catch up
            yield return new WaitForEndOfFrame();
            // Bits gathering
            yield return gameView.GatherBits();

            // It will up the pooling process to wait for the game to catch up
            yield return new WaitForEndOfFrame();
            // Pooling process
            yield return VfxPoolContainer.Instance.PoolAll();
            // Collects in one go what the pooling left behind.
            GC.Collect();
        }

        private void InitTutorial() {
            gameView.SceneLoaded += TutorialOnSceneLoaded;
            gameView.SetArena(ConfigManager.ConfigModel.GetArenaById("sandy_beach"));
            gameView.LoadScenes(GameMode.Tutorial);
        }

        private void TutorialOnSceneLoaded(GameView source) {
            // Bits gathering and pooling run side by side. Only the pooling holds back the map
            // download.
            StartCoroutine(gameView.GatherBits());
            StartCoroutine(PoolAndLoadTutorialMap());
        }

        // The weapons and their projectiles are pooled before the tutorial's mercenaries take them up, as a match pools them while matchmaking
        private IEnumerator PoolAndLoadTutorialMap() {
            yield return VfxPoolContainer.Instance.PoolAll();
            // A failed download cancels straight back to the main scene.
            UnityObjectUtils.LoadWithBestHTTP($"{ConfigManager.Config.StaticBaseUri}/maps/training.map", TutorialOnGameMapLoaded);
        }

        private void TutorialOnGameMapLoaded(bool success, object data) {
            if (!success) {
                Cancel();
                return;
            }

            // Started is set before Game exists. LateUpdate and Update return while Game is null,
            // so no step runs until the game below is built.
            SetState(GameControllerState.Started);

            // Process the game map file
            GameMap = SerializationUtils.DeserializeObject<Map>(new MemoryStream(data as byte[]));
            // The search is sized by the larger map side. For example, a 40 by 24 map gives 40.
            World.InitializeSearch(System.Math.Max(GameMap.Width, GameMap.Height));

            // Create the game object
            GameConfig config = new GameConfig {
                TeamCount = 2,
                MercenaryCount = 1,
                World = new World("tutorial", GameMap, 2, false, 0),
                ConfigModel = ConfigManager.ConfigModel,
                GameMode = GameMode.Tutorial,
                MaxItemsPerEntity = -1,
                BeginCountdown = 0,
                ServerUpdateFrequency = ServerUpdateFrequency,
                MinMercenaryBatteryLoot = 0,
                ParachuteDeploymentHeight = 6,
                ParachuteFallSpeed = 1f,
                ParachuteFallSpeedFast = 2f,
                ParachuteHorizontalSpeed = 4,
                ParachuteGroundHeight = 0.5f
            };

            CMArena = ConfigManager.ConfigModel.GetArenaById("sandy_beach");
            Game = new Pellabex.Senso.Model.Game(config, CMArena);

            // Simulate the back-end matchmaking response
            Game.ProcessMatchmakingComplete(string.Empty, false, 0);
            // Playing is set directly, because no server starts the tutorial game.
            Game.State = GameState.Playing;

            // Id 0 has to match both the Mercenary created below and the view lookup handed to the
            // tutorial controller.
            UserMercenaryId = 0;
            gameView.Init(Game);

            // Create the user's mercenary
            CMClass cmClass = ConfigManager.ConfigModel.GetClassById("class_0", 1u);
            // The mercenary joins the user team, takes class_0 at level 1u, and is named from the
            // class locale.
            UserMercenary = new Mercenary(UserMercenaryId, 1u, cmClass, Game, LocalisationManager.GetLocale(cmClass.NameLocaleId), (int) TeamType.User, -1);
            UserMercenary.SetTeam(UserMercenary.TeamIndex);
            // A fixed spawn point on the training map.
            UserMercenary.Collider.Position = new Point(11f, 0f, 3f);
            UserMercenary.Grounded = true;
            Game.Server_SpawnMercenary(UserMercenary, UserMercenary.Collider.Position, UserMercenary.Speed, UserMercenary.Angle, UserMercenary.TargetLinearSpeed);
            // Starts with the weapon's initial ammo for its calibre, because no server sends ammo
            // updates in the tutorial.
            UserMercenary.UpdateAmmo(new Dictionary<int, int> { { UserMercenary.Weapon.CmWeapon.Calibre, UserMercenary.Weapon.CmWeapon.InitialAmmo } });
            gameUIView.Init(gameUIView.gameObject.name, null, GameMode);

            // Enable the game input
            GameInputManager.Enable();
            UIManager.HideLoadingPanel(true);
            
            // Start the tutorial controller (this will setup the artificial entities)
            TutorialController = new TutorialController(this, gameView, gameUIView, gameInputManager, UserMercenary, gameView.GetMercenaryView(UserMercenaryId));
            // Created last, because it needs the spawned user mercenary and that mercenary's view.
            TutorialController.Start();
        }

        private void TatamiClientOnMessageBatchStarted(TatamiClient source, int messageCount, bool reliable) {
            // Only reliable batches are wrapped in StartBatch and EndBatch for the map processor.
            // Unreliable ones are handled message by message.
            if (reliable) {
                MapMessageProcessor.StartBatch();
            }
        }

        private void TatamiClientOnMessageBatchFinished(TatamiClient source, bool reliable) {
            if (reliable) {
                MapMessageProcessor.EndBatch(gameView);
            }
        }

        private void TatamiClientOnHighLatencyStarted(TatamiClient source) {
            gameUIView.ShowBadConnection();
        }

        private void TatamiClientOnHighLatencyFinished(TatamiClient source) {
            gameUIView.HideBadConnection();
        }

        private void MatchmakingManagerOnMatchmakingError(MatchmakingManager source, MatchmakingErrorType errorType) {
            // Every matchmaking error type leaves the scene with the error exit mode.
            Cancel(true);
        }

        private void MatchmakingManagerOnMatchmakingComplete(MatchmakingManager source, MatchmakingGameConfig matchmakingGameConfig) {
            // Force garbage collection (clean-up leftovers from the old scene)
            GC.Collect();

            // Matched enables movement only. Fire and special fire stay disabled.
            SetState(GameControllerState.Matched);

            // Initialise the game object
            GameConfig config = new GameConfig {
                TeamCount = matchmakingGameConfig.TeamCount,
                MercenaryCount = matchmakingGameConfig.MercenaryCount,
                World = new World(matchmakingGameConfig.GameMapName, matchmakingGameConfig.GameMap, matchmakingGameConfig.TeamCount, false, 0),
                ConfigModel = ConfigManager.ConfigModel,
                GameMode = GameMode,
                MaxItemsPerEntity = -1,
                BeginCountdown = 0,
                ServerUpdateFrequency = ServerUpdateFrequency,
                MinMercenaryBatteryLoot = 1,
                ParachuteFallSpeed = 2f,
                ParachuteFallSpeedFast = 4f
            };

            // Set the important references
            CMArena = matchmakingGameConfig.CMArena;
            // The game is built from the match config, which supplies the map and counts. The
            // parachute values not set here keep their defaults.
            Game = new Pellabex.Senso.Model.Game(config, CMArena);
            GameMap = matchmakingGameConfig.GameMap;

            // Observers have no mercenary, so UserMercenaryId stays -1 for them.
            if (GameUserMode == GameUserMode.Player) {
                UserMercenaryId = matchmakingGameConfig.UserMercenaryId;
            }

            // Start the game view
            gameView.Init(Game);
            gameUIView.Init(gameUIView.gameObject.name, null, GameMode);

            // Disable the loading panel
            UIManager.HideLoadingPanel(true);
        }

        private void TatamiClientOnError(TatamiClient tatamiClient, string error) {
        }

        /// <summary>
        /// Any disconnect before the game has finished cancels with the error exit. Finished,
        /// Cancelled and Destroyed are left as they are.
        /// </summary>
        private void TatamiClientOnDisconnected(TatamiClient tatamiClient, bool forced) {
            // If the client got disconnected before or during the match, then cancel everything
            if ((State == GameControllerState.None || State == GameControllerState.Initial || State == GameControllerState.Matchmaking) ||
                (State == GameControllerState.Matched) ||
                (State == GameControllerState.Started)) {
                Cancel(true);
            }
        }

        private void TatamiClientOnMessageReceived(TatamiClient tatamiClient, ushort type, BinaryReader binaryReader) {
            // Do not handle any messages when the player has cancelled the game
            if (State == GameControllerState.Cancelled || State == GameControllerState.Destroyed) {
                return;
            }

            // The wire type is cast straight to the enum. A type with no entry in
            // messageProcessorMap is dropped and its payload is left unread.
            ServerMessageCode serverMessageCode = (ServerMessageCode) type;

            if (messageProcessorMap.TryGetValue(serverMessageCode, out messageProcessor)) {
                messageProcessor(binaryReader, this, Game, gameView, gameUIView);
            }
        }

        private void GameInputManagerOnButtonUpdate(GameInputManager source, UserControl userControl, UserControlState userControlState) {
            switch (userControl) {
                case UserControl.SpecialFireButton:
                    // Special fire toggles on release. Releasing again while armed cancels it
                    // without consuming.
                    if (userControlState == UserControlState.Up) {
                        if (!IsSpecialFireActive) {
                            ActivateSpecialFire();
                        } else {
                            // Deactivate the special fire, don't consume if the user is dead
                            DeactivateSpecialFire(false);
                        }
                    }
                    break;

                case UserControl.FallSpeedUpButton:
                    // Send the user control update message that the user has started pressing the button (it can be either up or down)
                    if (IsNetworked) {
                        // Both press and release are sent. Nothing is applied locally, so the
                        // tutorial ignores this button.
                        TatamiClient.SendReliable(TatamiMessage.GetUserControlUpdateMessage((byte) userControl, (byte) userControlState));
                    }
                    break;
            }
        }

        private void GameInputManagerOnPointerUpdate(GameInputManager source, UserControl userControl, UserControlState userControlState, int index, Vector3 screenPosition, Vector3 worldPosition) {
            // Pointer input is ignored until a user mercenary is set.
            if (UserMercenary == null) {
                return;
            }

            switch (userControl) {
                case UserControl.Pointer:
                    switch (userControlState) {
                        case UserControlState.Down:
                            // With continuous fire, a tap fires at once and a 0.1 second timer
                            // repeats the shot. Special fire and weapons whose projectile gravity
                            // is below zero only aim on press and fire on release.
                            if (continuousFire) {
                                // With the special fire active, only start the fire (it is ended when the pointer is released)
                                if (IsSpecialFireActive) {
                                    StartFire(worldPosition);
                                } else {
                                    CMWeapon cmWeapon = UserMercenary.Weapon.CmWeapon;
                                
                                    if (cmWeapon.HasProjectile && cmWeapon.Projectile.Gravity < 0f) {
                                        StartFire(worldPosition);
                                    } else {
                                        StartFire(worldPosition);
                                        // Fires at once and hides the helper that StartFire has
                                        // just shown.
                                        EndFire(worldPosition, false, true);
                                    }

                                    // Make sure the timer is reset, in case the client receives a touch down message twice for some reason
                                    TimeManager.UnregisterTimerCallback(FireTimerId, TimeManagerOnFireTimer);
                                    TimeManager.StopTimer(FireTimerId);

                                    // The repeats aim at pointerUpdateWorldPosition, not at this
                                    // down position.
                                    TimeManager.StartTimer(FireTimerId, 0.1f);
                                    TimeManager.RegisterTimerCallback(FireTimerId, TimeManagerOnFireTimer);
                                }
                            } else {
                                StartFire(worldPosition);
                            }
                            break;

                        case UserControlState.Up:
                            if (continuousFire) {
                                // Both the timer and its callback are dropped, so no repeat can
                                // fire after release.
                                TimeManager.UnregisterTimerCallback(FireTimerId, TimeManagerOnFireTimer);
                                TimeManager.StopTimer(FireTimerId);
                            }

                            ClearCameraZoomAndOffset();
                            // Release always fires once more through EndFire, including after
                            // repeats in continuous mode.
                            EndFire(worldPosition, false);
                            break;

                        case UserControlState.Drag:
                            if (continuousFire) {
                                pointerUpdateWorldPosition = worldPosition;
                            }

                            // Aim and helper both use the pointer position here. The secondary
                            // joystick passes two different positions.
                            UpdateFire(worldPosition, worldPosition);
                            break;
                    }
                    break;
            }
        }

        private void TimeManagerOnFireTimer(string timerId, float intervalSeconds) {
            CMWeapon cmWeapon = UserMercenary.Weapon.CmWeapon;
            
            // Uses the same split as on press: these weapons fire only on release, so the repeat
            // skips them.
            if (IsSpecialFireActive || cmWeapon.HasProjectile && cmWeapon.Projectile.Gravity < 0f) {
                return;
            }
            
            StartFire(pointerUpdateWorldPosition);
            // hideFireHelper is false, which keeps the aim helper visible between repeats.
            EndFire(pointerUpdateWorldPosition, false, false);
        }

        private void GameInputManagerOnJoystickUpdate(GameInputManager source, UserControl userControl, UserControlState userControlState, int index, float angle, float value, float rawAngle) {
            switch (userControl) {
                case UserControl.Joystick:
                    // Mirrored games turn the stick by 180 degrees, so angle can reach 540 before
                    // it is encoded.
                    angle = ProcessMirrorAngle(angle);

                    // Send the user joystick control update message that the user has started pressing the joystick
                    byte angleByte = (byte) Mathf.RoundToInt(angle / 360f * 256);
                    // The stick value is all or nothing: anything above 0.05 is sent as 0xff,
                    // otherwise 0.
                    byte valueByte = value > 0.05f ? (byte) 0xff : (byte) 0x00;

                    // Decodes the byte into a movement heading. Byte 64 (90 degrees of stick)
                    // gives 0, and byte 0 gives about 90.4, because this divides by 255 where the
                    // encoding used 256. Byte 128 gives -90.4, which becomes 269.6 below.
                    float movementAngle = (64 - angleByte) * 360f / 0xff;
                    if (movementAngle >= 360f) {
                        movementAngle -= 360f;
                    }

                    if (movementAngle < 0f) {
                        movementAngle += 360f;
                    }

                    // Networked modes send every stick change. The tutorial applies a released
                    // stick directly as a stop.
                    if (IsNetworked) {
                        TatamiClient.SendReliable(TatamiMessage.GetUserJoystickControlUpdateMessage((byte) userControl, (byte) userControlState, angleByte, valueByte));
                    } else {
                        // In the tutorial process the joystick angle and value straight away
                        if (valueByte == 0) {
                            if (HasUserDrivingVehicle) {
                                UserDrivingVehicle.PredictedUpdate(movementAngle, 0f);
                            } else {
                                UserMercenary.PredictedUpdate(movementAngle, 0f);
                            }

                            return;
                        }
                    }

                    // The message above has already gone out by this point. From here on only
                    // local prediction is gated.
                    if (!GameInputManager.InputEnabled) {
                        return;
                    }

                    if (State != GameControllerState.Matched && State != GameControllerState.Started) {
                        return;
                    }

                    // Apply prediction only if it is enabled, if the user is moving and if the mercenary (or vehicle) is grounded
                    if (!ConfigManager.Config.Prediction ||
                        !GameInputManager.IsMoving ||
                        value <= 0.05f) {
                        return;
                    }

                    if (HasUserDrivingVehicle) {
                        // Process movement prediction with vehicle's max speed
                        float vehicleSpeed = UserDrivingVehicle.MaxSpeed;
                        // Prediction runs at full max speed, because the sent value is either full
                        // or nothing.
                        UserDrivingVehicle.PredictedUpdate(movementAngle, vehicleSpeed);
                    } else {
                        // A mercenary that is not grounded gets no predicted movement.
                        if (UserMercenary == null || !UserMercenary.Grounded) {
                            return;
                        }

                        // Process movement prediction with user mercenary's max speed
                        float mercenarySpeed = UserMercenary.MaxSpeed;
                        UserMercenary.PredictedUpdate(movementAngle, mercenarySpeed);
                    }
                    break;

                case UserControl.SecondaryJoystick:
                    // Only process the fire update if the secondary joystick is in the dragging state
                    if (source.IsSecondaryJoystickDragging) {
                        // The camera zoom and the fire update use rawAngle. The helper is drawn at
                        // angle.
                        UpdateFire(GetSecondaryJoystickFireTargetPosition(rawAngle, value), GetSecondaryJoystickFireTargetPosition(angle, value));
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the secondary joystick aims. Starting a drag turns the camera zoom toward the stick
        /// direction.
        /// </summary>
        private void GameInputManagerOnJoystickStartDrag(GameInputManager source, UserControl userControl, int index, float angle, float value) {
            if (userControl != UserControl.SecondaryJoystick) {
                return;
            }

            ApplyCameraZoomAndOffset(angle);

            if (continuousFire) {
                // With the special fire active, only start the fire (it is ended when the joystick is released)
                if (IsSpecialFireActive) {
                    StartFire(GetSecondaryJoystickFireTargetPosition(angle, value));
                } else {
                    // A new drag replaces any pending delayed start, so at most one is ever
                    // waiting.
                    if (delayBeforeContinuousFireCoroutine != null) {
                        CoroutineManager.Instance.StopExternalCoroutine(delayBeforeContinuousFireCoroutine);
                        delayBeforeContinuousFireCoroutine = null;
                    }

                    // Auto-fire begins 0.1 seconds after the drag starts and then repeats every
                    // 0.1 seconds. A flick that ends sooner fires only the release shot.
                    delayBeforeContinuousFireCoroutine = CoroutineManager.Instance.StartExternalCoroutine(StartAutoFire());
                }
            } else {
                StartFire(GetSecondaryJoystickFireTargetPosition(angle, value));
            }
        }

        private IEnumerator StartAutoFire() {
            yield return new WaitForSeconds(0.1f);

            // Clears any timer left from an earlier drag before starting a new one.
            TimeManager.UnregisterTimerCallback(JoystickFireTimerId, TimeManagerOnJoystickFireTimer);
            TimeManager.StopTimer(JoystickFireTimerId);

            TimeManager.StartTimer(JoystickFireTimerId, 0.1f);
            TimeManager.RegisterTimerCallback(JoystickFireTimerId, TimeManagerOnJoystickFireTimer);
        }

        private void TimeManagerOnJoystickFireTimer(string timerId, float intervalSeconds) {
            CMWeapon cmWeapon = UserMercenary.Weapon.CmWeapon;
            
            if (IsSpecialFireActive || cmWeapon.HasProjectile && cmWeapon.Projectile.Gravity < 0f) {
                return;
            }
            
            // Reads the live stick on every tick, so the repeats follow the stick without any drag
            // event.
            float angle = GameInputManager.SecondaryJoystickRawAngle;
            float value = GameInputManager.SecondaryJoystickValue;
            
            StartFire(GetSecondaryJoystickFireTargetPosition(angle, value));
            EndFire(GetSecondaryJoystickFireTargetPosition(angle, value), false, false);
        }

        private void GameInputManagerOnJoystickStopDrag(GameInputManager source, UserControl userControl, int index, float angle, float value) {
            if (userControl != UserControl.SecondaryJoystick) {
                return;
            }

            if (continuousFire) {
                // The pending start is stopped before the timer, so it cannot start the timer
                // again after release.
                if (delayBeforeContinuousFireCoroutine != null) {
                    CoroutineManager.Instance.StopExternalCoroutine(delayBeforeContinuousFireCoroutine);
                    delayBeforeContinuousFireCoroutine = null;
                }

                TimeManager.UnregisterTimerCallback(JoystickFireTimerId, TimeManagerOnJoystickFireTimer);
                TimeManager.StopTimer(JoystickFireTimerId);
            }

            ClearCameraZoomAndOffset();
            // The release shot fires whether or not any repeats ran.
            EndFire(GetSecondaryJoystickFireTargetPosition(angle, value), false);
        }

        private void GameInputManagerOnJoystickButtonTap(GameInputManager source, UserControl userControl) {
            // If the special fire is active, then do not auto aim
            if (IsSpecialFireActive) {
                return;
            }

            // Autoaim needs a full bar. A tap during the refill or the red warning does nothing.
            if (autoaimCharge < 1f) {
                return;
            }

            // The position is default(Vector3), so the message carries the origin, mirrored like
            // any other point in mirrored games.
            EndFire(default(Vector3), true);
            // Set the charge parameters of the autoaim
            if (GameMode == GameMode.Tutorial) {
                // The tutorial has no server to reset the autoaim, so the charge restarts here
                // with a 1 second refill.
                ResetAutoaim(true, 1f);
            }
        }

        /// <summary>
        /// Projects the stick onto the ground around the user mercenary, where value 1 reaches the
        /// full range. 0 degrees points along +z. For example, angle 90, value 0.5 and range 10 put
        /// the target 5 units along +x. Without a projectile the range falls back to 1.
        /// </summary>
        private Vector3 GetSecondaryJoystickFireTargetPosition(float angle, float value) {
            // Define the fire target's position in accordance with the mercenary's position and orientation
            Vector3 position = UserMercenary.Collider.Position.ToVector3();

            // Retrieve the weapon's firing range from the configuration
            float weaponRange;
            if (IsSpecialFireActive) {
                // If the user has a flare, then force the weapon's firing range to be the flare launcher's weapon range
                if (UserMercenary.HasFlare) {
                    // Holding a flare overrides the special weapon's range with the flare
                    // launcher's range.
                    weaponRange = ConfigManager.ConfigModel.GetWeaponById("flare_launcher").Projectile.Range;
                } else {
                    weaponRange = UserMercenary.SpecialWeapon?.CmWeapon?.Projectile?.Range ?? 1f;
                }
            } else {
                weaponRange = UserMercenary.Weapon?.CmWeapon?.Projectile?.Range ?? 1f;
            }

            position.y = 0f;
            position.x += Mathf.Sin(angle * Mathf.Deg2Rad) * value * weaponRange;
            position.z += Mathf.Cos(angle * Mathf.Deg2Rad) * value * weaponRange;
            return position;
        }

        /// <summary>
        /// Starts the firing process.
        /// </summary>
        /// <param name="worldPosition"></param>
        private void StartFire(Vector3 worldPosition) {
            // Check for a dead user mercenary
            if (!UserMercenary.Alive) {
                return;
            }

            // Each press turns the zoom toward the aimed position.
            ApplyCameraZoomAndOffset(worldPosition);

            // Show the fire helper
            if (IsSpecialFireActive) {
                gameView.ShowUserMercenaryFireHelper(UserMercenary, worldPosition, UserMercenary.HasFlare ? FireHelperType.Flare : FireHelperType.Special);
            } else {
                gameView.ShowUserMercenaryFireHelper(UserMercenary, worldPosition, FireHelperType.Default);
            }

            // Send the input fire update message
            if (UserMercenary.SpecialWeapon.CmWeapon.Shield) {
                // Only shield special weapons report the aim on press. Aim updates during a drag
                // depend on SendInputFireUpdateMessage instead.
                if (IsNetworked) {
                    TatamiClient.SendReliable(TatamiMessage.GetUserInputFireUpdateMessage(IsSpecialFireActive, worldPosition.ToPoint()));
                }
            }
        }

        /// <summary>
        /// Ends the firing process.
        /// </summary>
        /// <param name="worldPosition"></param>
        private void EndFire(Vector3 worldPosition, bool autoaim, bool hideFireHelper = true) {
            // The hint and helper are cleared on every release, even for a dead mercenary. Only
            // the send below is gated.
            gameUIView.ControlView.HideFireTutorialText();

            // Hide the fire helper
            if (hideFireHelper) {
                gameView.HideUserMercenaryFireHelper(UserMercenary);
            }

            // A mercenary holding a flare always gets to send the shot, whatever CanFireWeapon
            // says.
            if (!UserMercenary.CanFireWeapon(IsSpecialFireActive) && !UserMercenary.HasFlare) {
                return;
            }

            Point point = worldPosition.ToPoint();
            // Mirrored the same way as the camera position sent in ProcessCamera.
            point = ProcessMirrorCoordinates(point);

            if (autoaim) {
                // White marks the bar as spent until ResetAutoaim sets it again.
                gameUIView.SetAutoaimFill(autoaimCharge, Color.white);
            }

            // Send the input fire message
            if (IsNetworked) {
                TatamiClient.SendReliable(TatamiMessage.GetUserInputFireMessage(IsSpecialFireActive, autoaim, point));
            } else if (GameMode == GameMode.Tutorial) {
                TutorialController.ProcessFire(IsSpecialFireActive, autoaim, point);
            }

            if (IsSpecialFireActive) {
                // A special shot is single use. Firing it leaves special mode and marks the button
                // as fired.
                DeactivateSpecialFire(true);
            }
        }

        /// <summary>
        /// Updates the firing process.
        /// </summary>
        /// <param name="worldPosition"></param>
        private void UpdateFire(Vector3 worldPosition, Vector3 wp) {
            // Check for a dead user mercenary
            if (!UserMercenary.Alive) {
                // Hides the helper as soon as the mercenary dies during a drag.
                gameView.HideUserMercenaryFireHelper(UserMercenary);
                return;
            }

            ApplyCameraZoomAndOffset(worldPosition);

            // Show the fire helper
            if (IsSpecialFireActive) {
                gameView.ShowUserMercenaryFireHelper(UserMercenary, wp, UserMercenary.HasFlare ? FireHelperType.Flare : FireHelperType.Special);
            } else {
                gameView.ShowUserMercenaryFireHelper(UserMercenary, wp, FireHelperType.Default);
            }

            // Send the input fire update message
            if (SendInputFireUpdateMessage && IsNetworked) {
                TatamiClient.SendReliable(TatamiMessage.GetUserInputFireUpdateMessage(IsSpecialFireActive, worldPosition.ToPoint()));
            }
        }

        /// <summary>
        /// Set the user mercenary reference.
        /// </summary>
        /// <param name="mercenary"></param>
        public void SetUserMercenary(Mercenary mercenary) {
            UserMercenary = mercenary;
        }

        /// <summary>
        /// Check if the user mercenary ID is the same as the supplied entityId.
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool IsUserMercenary(int entityId) {
            return UserMercenary != null && UserMercenary.Id == entityId;
        }

        /// <summary>
        /// Check if the supplied mercenary is set and whether it's the same as the user mercenary or not.
        /// </summary>
        /// <param name="mercenary"></param>
        /// <returns></returns>
        public bool IsUserMercenary(Mercenary mercenary) {
            // Compares by reference, not by id, so another instance with the same id does not
            // match.
            return HasUserMercenary && ReferenceEquals(mercenary, UserMercenary);
        }

        /// <summary>
        /// Check if the team index of the supplied teamIndex is the same as the user mercenary's team index.
        /// </summary>
        /// <param name="teamIndex"></param>
        /// <returns></returns>
        public bool IsUserMercenaryTeam(int teamIndex) {
            // Team index 255 never matches the user's team.
            if (teamIndex == 255) {
                return false;
            }

            return HasUserMercenary && UserMercenary.TeamIndex == teamIndex;
        }

        /// <summary>
        /// Check if the supplied vehicle is set and whether it's the same as the user's driving vehicle or not.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns></returns>
        public bool IsUserDrivingVehicle(Vehicle vehicle) {
            return HasUserDrivingVehicle && ReferenceEquals(vehicle, UserDrivingVehicle);
        }

        /// <summary>
        /// Sets the user driving vehicle.
        /// </summary>
        /// <param name="vehicle"></param>
        public void SetUserDrivingVehicle(Vehicle vehicle) {
            // Setting the same vehicle again does nothing, so the controls are only swapped on a
            // real change.
            if (ReferenceEquals(UserDrivingVehicle, vehicle)) {
                return;
            }

            UserDrivingVehicle = vehicle;
            
            // Handle control interface
            gameUIView.ControlView.HideSecondaryJoystick();
            gameUIView.ControlView.HideSpecialWeaponButtonView();
            gameUIView.ControlView.ShowExitVehicleButton();
        }

        /// <summary>
        /// Process the clear driving vehicle event.
        /// </summary>
        public void ClearUserDrivingVehicle() {
            if (UserDrivingVehicle == null) {
                return;
            }

            UserDrivingVehicle = null;
            
            // Hide the exit vehicle button
            gameUIView.ControlView.ShowSecondaryJoystick();
            gameUIView.ControlView.HideExitVehicleButton();

            // Show the special weapon button if the tutorial is complete
            if (AppUser.Instance.TutorialComplete) {
                // The special weapon button stays hidden until the tutorial is complete.
                gameUIView.ControlView.ShowSpecialWeaponButtonView();
            }
        }

        /// <summary>
        /// Set the observer bet team index.
        /// </summary>
        /// <param name="betTeamIndex"></param>
        public void SetBetTeamIndex(byte betTeamIndex) {
            BetTeamIndex = betTeamIndex;
        }

        /// <summary>
        /// Handler method for late update.
        /// </summary>
        private void LateUpdate() {
            // Only Started steps the simulation. In Matched no entity update runs here.
            if (State != GameControllerState.Started) {
                return;
            }

            if (Game == null) {
                return;
            }

            // Call the update method on the game object for every update at the server frequency rate
            remainingTime += UnityEngine.Time.deltaTime;
            bool hadUpdate = false;
            // Fixed-step catch-up. At 20 Hz a 0.12 second frame runs two steps and carries 0.02
            // seconds over. A long stall runs every missed step in a single frame.
            while (remainingTime > targetDeltaTime) {
                if (GameMode == GameMode.Tutorial) {
                    // In the tutorial the tutorial controller drives the updates in place of
                    // Game.UpdateEntities.
                    TutorialController.Update();
                } else {
                    Game.UpdateEntities();
                }

                remainingTime -= targetDeltaTime;
                hadUpdate = true;
            }

            // Update the game view visibility
            if (hadUpdate) {
                // Visibility is refreshed only after at least one step.
                gameView.UpdateVisibility();
            }

            // Process the camera
            if (IsNetworked) {
                // Only networked games report the camera area.
                ProcessCamera();
            }
        }

        /// <summary>
        /// Update handler method.
        /// </summary>
        private void Update() {
            // Stop the host from updating when the game is not in the periphery of operation
            if (State != GameControllerState.Matched && State != GameControllerState.Started) {
                // Unlike LateUpdate, this also runs in Matched, so observer input and the autoaim
                // bar work before the start.
                return;
            }

            if (Game == null) {
                return;
            }

            // Process the observers give/take input (they do not have a joystick and therefore they have a separate input process from the player)
            if (GameUserMode != GameUserMode.Player) {
                // Every non-player mode takes mouse input here. Players go through the input
                // manager handlers.
                ProcessObserverInput();
            }

            // Autoaim logic
            if (autoaimChargeTime > 0f) {
                // The bar refills at 1 / autoaimChargeTime per second, so with 2 seconds it goes
                // from 0 to 1 over two seconds, then clamps to 1 and turns green.
                autoaimCharge += UnityEngine.Time.deltaTime / autoaimChargeTime;
                gameUIView.SetAutoaimFill(autoaimCharge, Color.yellow);
                if (autoaimCharge >= 1f) {
                    autoaimCharge = 1f;
                    autoaimChargeTime = 0f;
                    gameUIView.SetAutoaimFill(autoaimCharge, Color.green);
                }
            } else if (autoaimWarningTime > 0f) {
                // The warning counts down only while no charge is running.
                autoaimWarningTime -= UnityEngine.Time.deltaTime;
                if (autoaimWarningTime <= 0f) {
                    autoaimWarningTime = 0f;
                    gameUIView.SetAutoaimFill(autoaimCharge, Color.green);
                }
            }

            if (State == GameControllerState.Started) {
                // Update the minimap camera view position
                gameUIView.MinimapView.UpdateCameraPosition(GameCamera.Instance.MinimapPosition.ToPoint());
            }
        }

        #region GameController: Observer methods

        /// <summary>
        /// Processes the observer touch input with camera changing (to the selected camera) and position manipulation (the map).
        /// </summary>
        private void ProcessObserverInput() {
            // If the followed mercenary is dead, then stop following it
            if (cameraFollowedMercenary != null && !cameraFollowedMercenary.Alive) {
                // Drag is dropped as well, so a dead target also ends any drag in progress.
                cameraFollowedMercenary = null;
                mapDragging = false;
            }

            // Handle mouse button states 
            if (UnityEngine.Input.GetMouseButtonDown(0)) {
                // If the event trigger is active and the user hasn't clicked on an UI element, then give an event trigger and return out of this method
                if (IsEventTriggerActive && !UIUtils.IsPointerOverUIObject(UnityEngine.Input.mousePosition)) {
                    // A tap while the event trigger is armed is spent on the trigger. If no ground
                    // point is found, the tap falls through to selection.
                    if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f), out Vector3 worldPosition, GameCamera.Instance.UnityCamera)) {
                        gameUIView.ObserverView.DisableEventTriggerButton();
                        IsEventTriggerActive = false;

                        if (IsNetworked) {
                            TatamiClient.SendReliable(TatamiMessage.GetEventTriggerMessage(worldPosition.ToPoint()));
                        }

                        return;
                    }
                }

                RaycastHit raycastHit;
                Ray ray = GameCamera.Instance.UnityCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
                // Only the transform that was hit is checked for a MercenaryView, not its parents.
                if (Physics.Raycast(ray, out raycastHit)) {
                    Transform hitTransform = raycastHit.transform;
                    MercenaryView mercenaryView = hitTransform.GetComponent<MercenaryView>();
                    if (mercenaryView != null) {
                        Mercenary mercenary = mercenaryView.Mercenary;
                        cameraFollowedMercenary = mercenary;
                        
                        // Stop the map dragging and start observing the mercenary
                        mapDragging = false;
                        // Selecting a mercenary snaps the camera to it. When a death bet is armed,
                        // that same tap places the bet.
                        StartObservingMercenary(mercenary.Id, true);

                        // If death bet mode is active and the selected mercenary has no death bet, then give a death bet and return out of this method
                        if (IsDeathBetActive && !mercenaryView.HasDeathBet) {
                            gameUIView.ObserverView.HideDeathBetButton();
                            IsDeathBetActive = false;

                            if (IsNetworked) {
                                TatamiClient.SendReliable(TatamiMessage.GetDeathBetMessage(mercenary.Id));
                            }
                        }
                        
                        return;
                    }
                }

                // Dragging starts only off the UI. It records the mouse and the camera target so
                // each frame measures from the start of the drag.
                if (!UIUtils.IsPointerOverUIObject(UnityEngine.Input.mousePosition)) {
                    mapDragging = true;
                    StopObservingMercenary();
                    mapDraggingMousePosition = UnityEngine.Input.mousePosition;
                    mapDraggingCameraTargetPosition = GameCamera.Instance.TargetPosition;
                }
            } else if (UnityEngine.Input.GetMouseButtonUp(0)) {
                mapDragging = false;
                return;
            }

            // If the map dragging is off, then don't drag the map
            if (!mapDragging) {
                return;
            }

            // Drag the camera (and the map)
            if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f), out Vector3 dragWorldPosition, GameCamera.Instance.UnityCamera)) {
                // The mouse delta is scaled to the UI reference width, so the same swipe pans the
                // same distance on any screen. Screen y becomes world z.
                Vector3 drag = (mapDraggingMousePosition - UnityEngine.Input.mousePosition) / (Screen.width / UIManager.ReferenceWidth);
                drag.z = drag.y;
                drag.y = 0f;
                
                Vector3 targetPosition = GameCamera.Instance.TargetPosition;
                // Each frame the camera moves a fifth of the way toward the goal. The goal is the
                // start target plus the drag divided by 50, so a 500 unit drag at the reference
                // width moves it 10 units.
                targetPosition += ((mapDraggingCameraTargetPosition + drag / 50f) - GameCamera.Instance.TargetPosition) / 5f;
                GameCamera.Instance.UpdateTargetPosition(targetPosition);
            }
        }

        /// <summary>
        /// Starts observing a mercenary (sets the camera to the mercenary's position and set it to follow the mercenary).
        /// </summary>
        /// <param name="mercenaryId"></param>
        /// <param name="cameraSnap"></param>
        /// <param name="delay"></param>
        public void StartObservingMercenary(int mercenaryId, bool cameraSnap, float delay = 0f) {
            // -1 is the no-mercenary value and is ignored.
            if (mercenaryId == -1) {
                return;
            }

            // If it's the same observed mercenary, don't do anything
            if (mercenaryId == ObservedMercenaryId) {
                return;
            }

            // If a mercenary was observed before this message is received, then stop observing on the server side
            if (IsNetworked) {
                // The end message goes out even when nothing was observed, in which case it
                // carries -1.
                TatamiClient.SendReliable(TatamiMessage.GetObserverEndMessage(ObservedMercenaryId));
            }
            
            // Update the observed mercenary ID
            ObservedMercenaryId = mercenaryId;

            // Start observing on the server side
            if (IsNetworked) {
                TatamiClient.SendReliable(TatamiMessage.GetObserverStartMessage(ObservedMercenaryId));
            }

            // Set the camera target
            MercenaryView mercenaryView = gameView.GetMercenaryView(mercenaryId);
            // With no view for this id the server side still switches, but the camera keeps its
            // current target.
            if (mercenaryView != null) {
                if (!GameCamera.Instance.HasTarget || GameCamera.Instance.TargetTransform != mercenaryView.transform) {
                    GameCamera.Instance.SetTarget(mercenaryView.transform, cameraSnap, delay);
                }
            }
        }

        /// <summary>
        /// Stops observing a mercenary (does not follow any mercenary).
        /// </summary>
        public void StopObservingMercenary() {
            if (ObservedMercenaryId == -1) {
                return;
            }

            // Stop observing on the server side
            if (IsNetworked) {
                TatamiClient.SendReliable(TatamiMessage.GetObserverEndMessage(ObservedMercenaryId));
            }

            ObservedMercenaryId = -1;

            // Clear the camera target
            if (GameCamera.Instance.HasTarget) {
                GameCamera.Instance.ClearTarget();
            }
        }

        #endregion

        /// <summary>
        /// Sends a TatamiMessage.SXMessageCameraTargetPosition message after a threshold on the visible tile area position.
        /// </summary>
        private void ProcessCamera() {
            GameCamera gameCamera = GameCamera.Instance;

            // Only moves of more than one unit from the last sent position are reported. Small
            // drift is compared with that baseline, not with the previous frame.
            float positionMagnitudeDelta = (lastVisibleTileAreaPosition - gameCamera.VisibleTileAreaPosition).magnitude;
            if (positionMagnitudeDelta > 1f) {
                lastVisibleTileAreaPosition = gameCamera.VisibleTileAreaPosition;
                float inX = lastVisibleTileAreaPosition.x;
                float inZ = lastVisibleTileAreaPosition.z;

                inX = ProcessMirrorCoordinateX(inX);
                inZ = ProcessMirrorCoordinateZ(inZ);

                if (IsNetworked) {
                    Vector3 eulerAngles = gameCamera.transform.eulerAngles;
                    // The camera pitch is sent along with the mirrored x and z.
                    TatamiClient.SendReliable(TatamiMessage.GetCameraTargetPositionMessage(inX, inZ, eulerAngles.x));
                }
            }
        }

        /// <summary>
        /// Sets the game controller state and calls the state changed event.
        /// </summary>
        /// <param name="newState"></param>
        public void SetState(GameControllerState newState) {
            // Setting the current state again logs a warning and does nothing, so StateChanged
            // fires only on a real change.
            if (State == newState) {
                Debug.LogWarning($"[GameController.SetState] {newState} should be different to current state {State}");
                return;
            }

            State = newState;

            switch (State) {
                case GameControllerState.Cancelled:
                case GameControllerState.Finished:
                case GameControllerState.Destroyed:
                    // Every end state stops both fire timers, so no repeat shot fires afterwards.
                    TimeManager.UnregisterTimerCallback(FireTimerId, TimeManagerOnFireTimer);
                    TimeManager.StopTimer(FireTimerId);

                    TimeManager.UnregisterTimerCallback(JoystickFireTimerId, TimeManagerOnJoystickFireTimer);
                    TimeManager.StopTimer(JoystickFireTimerId);
                    break;
            }

            switch (State) {
                case GameControllerState.None:
                case GameControllerState.Initial:
                case GameControllerState.Matchmaking:
                case GameControllerState.Destroyed:
                    gameInputManager.Disable();
                    break;

                case GameControllerState.Cancelled:
                case GameControllerState.Finished:
                    gameInputManager.Disable();
                    break;

                case GameControllerState.Matched:
                    gameInputManager.EnableMovement();
                    gameInputManager.DisableFire();
                    gameInputManager.DisableSpecialFire();
                    break;

                case GameControllerState.Started:
                    // Pause and quit analytics measure their duration from this time.
                    gameStartTimeUtc = DateTime.UtcNow;

                    gameInputManager.EnableMovement();
                    break;
            }

            StateChanged?.Invoke(this, State);
        }

        /// <summary>
        /// Processes general entity info with interpolation.
        /// </summary>
        /// <param name="binaryReader"> The message with the entity state information. </param>
        /// <param name="entity"> The entity to process the information on. </param>
        /// <param name="interpolate"> Whether to interpolate or simply call update server state. </param>
        public void ProcessEntityInfo(BinaryReader binaryReader, Entity entity, bool interpolate = false, bool setAlive = false) {
            // Read the common message parameters
            float angle = binaryReader.ReadSingle();
            // All five fields are read before the null check, so the reader moves past this block
            // even for an unknown entity.
            Point position = binaryReader.ReadPoint();
            Point targetPosition = binaryReader.ReadPoint();
            float speed = binaryReader.ReadSingle();
            float targetLinearSpeed = binaryReader.ReadSingle();

            if (entity == null) {
                return;
            }

            // The target is passed as an offset from the position, not as an absolute point.
            entity.ExternalUpdate(position, targetPosition - position, angle, targetLinearSpeed, speed, setAlive);
        }

        /// <summary>
        /// Reflects a tile index across the map. On a width of 32, x 0 becomes 31 and 31 becomes 0.
        /// Nothing is mirrored before Matched.
        /// </summary>
        public int ProcessMirrorCoordinateX(int input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            return GameMap.Width - 1 - input;
        }

        public float ProcessMirrorCoordinateX(float input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            return GameMap.Width - 1 - input;
        }

        public int ProcessMirrorCoordinateZ(int input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            return GameMap.Height - 1 - input;
        }

        public float ProcessMirrorCoordinateZ(float input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            return GameMap.Height - 1 - input;
        }

        public Vector3 ProcessMirrorCoordinates(Vector3 input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            input.x = GameMap.Width - 1 - input.x;
            input.z = GameMap.Height - 1 - input.z;
            return input;
        }

        public Point ProcessMirrorCoordinates(Point input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            input.X = GameMap.Width - 1 - input.X;
            input.Z = GameMap.Height - 1 - input.Z;
            return input;
        }

        /// <summary>
        /// Inputs near 360 come back as up to 540. The joystick byte encoding wraps these values.
        /// </summary>
        public float ProcessMirrorAngle(float input) {
            if (!IsMirrored || State < GameControllerState.Matched) {
                return input;
            }

            return input + 180f;
        }

        /// <summary>
        /// Activates the special fire and enters special fire sate.
        /// </summary>
        public void ActivateSpecialFire() {
            if (IsSpecialFireActive) {
                return;
            }

            IsSpecialFireActive = true;
            gameInputManager.DisableSpecialFire();
            gameUIView.ControlView.UpdateSpecialWeaponButtonViewState(SpecialWeaponButtonViewState.Active);

            // The hint depends on whether a flare is held, in line with the flare range used for
            // aiming.
            var triggerMessageKey = UserMercenary.HasFlare ? "game_flare_hint" : "game_special_hint";
            UIManager.ActivateVignetteSpecial(triggerMessageKey);
        }

        /// <summary>
        /// Deactivates the special fire mode.
        /// </summary>
        public void DeactivateSpecialFire(bool consume) {
            if (!IsSpecialFireActive) {
                return;
            }

            IsSpecialFireActive = false;
            // Consume decides between the fired look and the plain inactive look for the button.
            gameUIView.ControlView.UpdateSpecialWeaponButtonViewState(consume ? SpecialWeaponButtonViewState.Fired : SpecialWeaponButtonViewState.Inactive);
            UIManager.DeactivateVignetteSpecial();
        }

        /// <summary>
        /// Activates the death bet mode.
        /// </summary>
        public void ActivateDeathBet() {
            IsDeathBetActive = true;
        }

        /// <summary>
        /// Deactivates the death bet mode.
        /// </summary>
        public void DeactivateDeathBet() {
            IsDeathBetActive = false;
        }

        /// <summary>
        /// Activates the event trigger mode.
        /// </summary>
        public void ActivateEventTrigger() {
            IsEventTriggerActive = true;
        }

        /// <summary>
        /// Deactivates the event trigger mode.
        /// </summary>
        public void DeactivateEventTrigger() {
            IsEventTriggerActive = false;
        }

        /// <summary>
        /// Switches the game user mode to the ghost value. It should be applied in the event that the player dies and they subsequently opt to deploy a supply drop.
        /// </summary>
        public void SwitchToGhostGameUserMode() {
            // Input is re-initialised for Ghost and then disabled.
            GameUserMode = GameUserMode.Ghost;
            GameInputManager.Init(GameMode, GameUserMode);
            GameInputManager.Disable();
            gameUIView.Refresh(State);
        }

        /// <summary>
        /// Sets the drop alert with position and time.
        /// </summary>
        /// <param name="dropAlertEntityId"></param>
        /// <param name="dropAlertPosition"></param>
        public void SetDropAlert(int dropAlertEntityId, Vector2 dropAlertPosition) {
            DropAlertEntityId = dropAlertEntityId;
            DropAlertPosition = dropAlertPosition;
        }

        /// <summary>
        /// Clear drop alert with position and time.
        /// </summary>
        public void ClearDropAlert() {
            DropAlertEntityId = -1;
            DropAlertPosition = Vector2.zero;
        }

        /// <summary>
        /// Sets the target item.
        /// </summary>
        /// <param name="targetItem"></param>
        public void SetTargetItem(Item targetItem) {
            TargetItem = targetItem;
        }

        /// <summary>
        /// Clears the target item.
        /// </summary>
        public void ClearTargetItem() {
            TargetItem = null;
        }

        /// <summary>
        /// Closes the network connection.
        /// </summary>
        public void CloseConnection() {
            // Only networked games have a client, and an idle client is not closed again.
            if (IsNetworked && TatamiClient.State != TatamiClientState.Idle) {
                TatamiClient.Close();
            }
        }

        /// <summary>
        /// Cancels the game and goes back to the main scene.
        /// </summary>
        public void Cancel(bool networkProblem = false) {
            // Cancel, Exit and Replay all leave by entering Cancelled. Any further call after that
            // is ignored.
            if (State == GameControllerState.Cancelled) {
                return;
            }

            SetState(GameControllerState.Cancelled);
            OutpostApp.Instance.SwitchScene(OutpostScene.Main, new MainSceneData(networkProblem ? GameControllerExitMode.Error : GameControllerExitMode.Default));
        }

        /// <summary>
        /// Exits the game and goes back to the main scene.
        /// </summary>
        public void Exit() {
            if (State == GameControllerState.Cancelled) {
                return;
            }

            SetState(GameControllerState.Cancelled);
            OutpostApp.Instance.SwitchScene(OutpostScene.Main, new MainSceneData(GameControllerExitMode.Default));
        }

        /// <summary>
        /// Exits the game and goes back to the main scene.
        /// </summary>
        public void Replay() {
            if (State == GameControllerState.Cancelled) {
                return;
            }

            // The analytics data is read before the state changes.
            EventManager.Dispatch(null, EventPlayAgain, Game.AliveMercenaryCount(), Game.TeamKillCount(0));
            UIManager.ShowLoadingPanel(null, UILayer.Global, true, false);

            SetState(GameControllerState.Cancelled);
            OutpostApp.Instance.SwitchScene(OutpostScene.Main, new MainSceneData(GameControllerExitMode.Replay));
        }

        private void OutpostAppPause(OutpostApp source, bool isPaused) {
            if (isPaused) {
                int aliveMercenaryCount = Game != null ? Game.AliveMercenaryCount() : 0;
                // The duration is rounded up to whole seconds, so 12.2 seconds becomes 13.
                float duration = (float) System.Math.Ceiling(DateTime.UtcNow.Subtract(gameStartTimeUtc).TotalSeconds);

                EventManager.Dispatch(null, EventGamePause, GameQuitAnalyticData.FromGameQuitResponse(duration, State, aliveMercenaryCount, UserMercenary));
            }
        }

        private void OutpostAppQuit(OutpostApp source) {
            int aliveMercenaryCount = Game != null ? Game.AliveMercenaryCount() : 0;
            float duration = (float) System.Math.Ceiling(DateTime.UtcNow.Subtract(gameStartTimeUtc).TotalSeconds);

            EventManager.Dispatch(null, EventGameQuit, GameQuitAnalyticData.FromGameQuitResponse(duration, State, aliveMercenaryCount, UserMercenary));
        }

        /// <summary>
        /// OnDestroy method - only when the game scene is being destroyed or the application has closed.
        /// </summary>
        private void OnDestroy() {
            // Entering Destroyed first stops the fire timers and disables input. Message handling
            // is refused from this point on, before the handlers are removed.
            SetState(GameControllerState.Destroyed);

            OutpostApp.Instance.Pause -= OutpostAppPause;
            OutpostApp.Instance.Quit -= OutpostAppQuit;

            // Remove the game input events
            gameInputManager.ButtonUpdate -= GameInputManagerOnButtonUpdate;
            gameInputManager.PointerUpdate -= GameInputManagerOnPointerUpdate;
            gameInputManager.JoystickUpdate -= GameInputManagerOnJoystickUpdate;
            gameInputManager.JoystickStartDrag -= GameInputManagerOnJoystickStartDrag;
            gameInputManager.JoystickStopDrag -= GameInputManagerOnJoystickStopDrag;
            gameInputManager.JoystickButtonTap -= GameInputManagerOnJoystickButtonTap;

            // Close the network
            CloseConnection();

            // Remove the network events
            if (TatamiClient != null) {
                TatamiClient.Error -= TatamiClientOnError;
                TatamiClient.Disconnected -= TatamiClientOnDisconnected;
                TatamiClient.MessageReceived -= TatamiClientOnMessageReceived;
                TatamiClient.MessageBatchStarted -= TatamiClientOnMessageBatchStarted;
                TatamiClient.MessageBatchFinished -= TatamiClientOnMessageBatchFinished;
                TatamiClient.HighLatencyStarted -= TatamiClientOnHighLatencyStarted;
                TatamiClient.HighLatencyFinished -= TatamiClientOnHighLatencyFinished;
                TatamiClient.Dispose();
                TatamiClient = null;
            }

            // Destroy the tutorial controller (if it is set)
            TutorialController?.Destroy();

            // Remove the timer events
            TimeManager.UnregisterTimerCallback(FireTimerId, TimeManagerOnFireTimer);
            TimeManager.StopTimer(FireTimerId);

            TimeManager.UnregisterTimerCallback(JoystickFireTimerId, TimeManagerOnJoystickFireTimer);
            TimeManager.StopTimer(JoystickFireTimerId);
        }

        /// <summary>
        /// Resets the camera zoom.
        /// </summary>
        private void ClearCameraZoomAndOffset() {
            GameCamera.Instance.ClearZoom();
        }

        /// <summary>
        /// Applies the camera zoom.
        /// </summary>
        /// <param name="worldPosition"></param>
        private void ApplyCameraZoomAndOffset(Vector3 worldPosition) {
            Vector3 position = UserMercenary.Collider.Position.ToVector3();
            Vector3 direction = position - worldPosition;
            // Uses the same angle convention as GetSecondaryJoystickFireTargetPosition. A target
            // along +x gives 90, and one along +z gives 360, which is the same as 0.
            ApplyCameraZoomAndOffset(270f - Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// Applies the camera zoom.
        /// </summary>
        /// <param name="angle"></param>
        private void ApplyCameraZoomAndOffset(float angle) {
            // The forward offset uses the range of the weapon about to fire, while the zoom amount
            // always comes from the primary weapon. For example, range 10 with AimOffsetRatio 0.3
            // shifts the view 3 units.
            float forwardOffset = 0f;
            if (IsSpecialFireActive) {
                if (UserMercenary.SpecialWeapon.CmWeapon.Projectile != null) {
                    forwardOffset = UserMercenary.SpecialWeapon.CmWeapon.Projectile.Range * UserMercenary.SpecialWeapon.CmWeapon.AimOffsetRatio;
                }
            } else {
                if (UserMercenary.Weapon.CmWeapon.Projectile != null) {
                    forwardOffset = UserMercenary.Weapon.CmWeapon.Projectile.Range * UserMercenary.Weapon.CmWeapon.AimOffsetRatio;
                }
            }

            GameCamera.Instance.Zoom(UserMercenary.Weapon.CmWeapon.ZoomAmount, angle, forwardOffset);
        }

        #region Logging

        /// <summary>
        /// Calls to these methods, argument evaluation included, are removed unless
        /// GAME_CONTROLLER_LOGS is defined.
        /// </summary>
        [Conditional("GAME_CONTROLLER_LOGS")]
        public static void Log(object message) {
            Debug.Log(message);
        }

        [Conditional("GAME_CONTROLLER_LOGS")]
        public static void LogWarning(object message) {
            Debug.LogWarning(message);
        }

        [Conditional("GAME_CONTROLLER_LOGS")]
        public static void LogError(object message) {
            Debug.LogError(message);
        }

        #endregion
    }
}
