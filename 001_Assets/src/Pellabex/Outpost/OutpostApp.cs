/*
 * Acts as the persistent application root. Awake sets orientation, physics stepping, drag
 * threshold and UI canvases, and keeps a single instance alive across scenes. Start shows the
 * splash and runs the bootstrap, and its completion sends the user to name selection, the tutorial
 * game or the menu. SwitchScene stores the scene data in OutpostModel.LoadSceneData before
 * switching. Game loads additively behind a faded-in loading panel, and Main unloads every other
 * scene. When the active scene changes, the canvases are re-initialised and the stored exit mode
 * decides whether a popup or a replay follows. Pause and quit are forwarded both through
 * EventManager and as C# events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pellabex.Outpost.Audio;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.Scenes;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.EventSystems;
using SceneManager = Pellabex.Parzival.Scenes.SceneManager;

namespace Pellabex.Outpost
{
	public class OutpostApp : MonoBehaviour
	{
		public delegate void ApplicationPauseEventHandler(OutpostApp source, bool isPaused);

		public delegate void ApplicationQuitEventHandler(OutpostApp source);

		/// <summary>
		/// Scene event system whose pixelDragThreshold Awake scales to the screen density.
		/// </summary>
		[SerializeField]
		private EventSystem eventSystem;

		[SerializeField]
		private RectTransform globalCanvasRectTransform;

		public const string EventApplicationPause = "OutpostApp.ApplicationPause";

		public const string EventApplicationQuit = "OutpostApp.ApplicationQuit";

		public const string EventSceneChange = "OutpostApp.SceneChange";

		/// <summary>
		/// Drag threshold in pixels at the reference density; Awake scales it up on denser screens
		/// but never lets it drop below this value.
		/// </summary>
		private const int BaseDragThreshold = 5;

		/// <summary>
		/// Reference density in Awake, used as the divisor when scaling the drag threshold and as
		/// the fallback when Screen.dpi reports 0.
		/// </summary>
		private const int BasePPI = 160;

		private PoolableAudioSource music;

		public event ApplicationPauseEventHandler Pause;

		public event ApplicationQuitEventHandler Quit;

		public RectTransform GlobalCanvasRectTransform => globalCanvasRectTransform;

        public static OutpostApp Instance { get; private set; }

        /// <summary>
        /// The context current when Awake runs on Unity's main thread; it is null until the first
        /// Awake.
        /// </summary>
        public static SynchronizationContext SynchronizationContext { get; private set; }

        /// <summary>
        /// Becomes true only in the bootstrap completion handler, and the Main branch of the
        /// scene-change handler reads exit modes only after that.
        /// </summary>
        public bool Bootstrapped { get; private set; }

		/// <summary>
		/// Scene last requested through SwitchScene, set at the start of the switch before any
		/// loading finishes.
		/// </summary>
		public OutpostScene CurrentScene { get; private set; }

		/// <summary>
		/// Derived from each newly active scene's build index, so it can lag behind CurrentScene
		/// while a game load is still running.
		/// </summary>
		public OutpostScene ActiveScene { get; private set; }

		private void Awake()
		{
			Debug.Log("[OutpostApp.Awake]");

			// Force landscape mode
			Screen.orientation = ScreenOrientation.AutoRotation;
			Screen.autorotateToPortrait = false;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortraitUpsideDown = false;

			// Set App to use a higher background loading priority to improve Splash Scene load
			Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;

			// Store synchronization context
			SynchronizationContext = SynchronizationContext.Current;
			// Unobserved task exceptions are logged and then marked observed, so they stop at the
			// log.
			TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

			// Init UIManager really early so static variables can be accessed from OutpostApp.Awake onwards
			UIManager.Init();

			// Return early if we already have an instance of OutpostApp
			if (Instance != null)
			{
				// A second OutpostApp removes its whole GameObject at once, so only the first
				// instance goes on to register scene handlers and become Instance.
				DestroyImmediate(gameObject);
				return;
			}

			// Manually handling simulation in FixedUpdate
			Physics.autoSimulation = false;
			Physics2D.autoSimulation = false;

			// This object survives scene loads; SwitchScene, the load coroutine and the scene
			// callbacks all run on it.
			DontDestroyOnLoad(gameObject);
			Instance = this;

			// Set drag threshold based on resolution
			var dpi = Screen.dpi;
			// Some devices report 0 dpi, and falling back to BasePPI makes the scale factor
			// exactly 1.
			if (Mathf.Approximately(dpi, 0f))
			{
				dpi = BasePPI;
			}

			// Worked example: at 480 dpi the threshold is 5 * 480 / 160 = 15 px; at 100 dpi it
			// would be 3, and Mathf.Max keeps it at 5.
			eventSystem.pixelDragThreshold = Mathf.Max(BaseDragThreshold, (int) (BaseDragThreshold * dpi / BasePPI));

			SceneManager.Init();
			// Only the surviving instance subscribes, so this handler runs once per scene change.
			SceneManager.ActiveSceneChanged += SceneManagerOnActiveSceneChanged;

			// Always init here is this is the first scene
			InitCanvases();

		}

		private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			Debug.LogError($"[OutpostApp.TaskSchedulerOnUnobservedTaskException] unobserved task exception {e.Exception.Message}");
			e.SetObserved();
		}

		private void SceneManagerOnActiveSceneChanged(UnityEngine.SceneManagement.Scene sourceScene, UnityEngine.SceneManagement.Scene targetScene)
		{
			// Init canvases here as well in case scene changed
			if (!InitCanvases())
			{
				// if could not find canvases, wait for end of frame and try again (there's an issue when changing scenes while close to end of frame and canvases aren't regarded as active)
				CoroutineManager.Instance.StartExternalCoroutine(InitCanvasesAsync());
			}
			
			// OutpostScene values are treated as build indices here and when the game scene is
			// loaded by index.
			ActiveScene = (OutpostScene) targetScene.buildIndex;
			
			// The event is dispatched after ActiveScene is updated, so listeners already see the
			// new value.
			EventManager.Dispatch(this, EventSceneChange, sourceScene, targetScene);

			var index = targetScene.buildIndex;
			switch (index)
			{
				// Main
				case (int) OutpostScene.Main:
				{
					// The cast needs the data passed to the most recent SwitchScene call to be
					// MainSceneData; before bootstrap completes, nothing here runs.
					if (Bootstrapped)
					{
						switch (((MainSceneData) OutpostModel.LoadSceneData).GameControllerExitMode)
						{
							// Normal load
							case GameControllerExitMode.Default:
								break;

							// User cancelled a game, show message
							case GameControllerExitMode.Cancel:
							{
								UIManager.HideLoadingPanel(true);
								UIManager.ShowPopup("game_cancel_title".ToLocale(), "game_cancel_body".ToLocale(), new[] { "option_accept".ToLocale() });
								break;
							}

							// Error happened on game load, show message
							case GameControllerExitMode.Network:
							{
								UIManager.HideLoadingPanel(true);
								UIManager.ShowPopup("general_error_title".ToLocale(), "general_error_body".ToLocale(), new[] {"option_accept".ToLocale()});
								break;
							}

							// Load game to replay
							case GameControllerExitMode.Replay:
							{
								// Replay goes straight back to Game with the last game's modes,
								// which also replaces LoadSceneData with the new GameSceneData.
								SwitchScene(OutpostScene.Game, new GameSceneData(GameController.LastGameMode, GameController.LastGameUserMode));
								break;
							}
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// Returns false when no [UI] root exists yet, and the scene handler then falls back to
		/// polling at the end of each frame.
		/// </summary>
		private static bool InitCanvases()
		{
			var rootUiGameObject = GameObject.Find("[UI]");
			if (rootUiGameObject != null)
			{
				UIManager.InitCanvases(rootUiGameObject.transform);
			}
			else
			{
				Debug.LogWarning("[OutpostApp.InitCanvases] missing root UI game object [UI]");
			}

			return rootUiGameObject != null;
		}

		/// <summary>
		/// Checks once per end of frame until the [UI] root exists, then initialises the canvases
		/// exactly once.
		/// </summary>
		private static System.Collections.IEnumerator InitCanvasesAsync()
		{
			var rootUiGameObject = GameObject.Find("[UI]");
			while (rootUiGameObject == null)
			{
				yield return new WaitForEndOfFrame();
				rootUiGameObject = GameObject.Find("[UI]");
			}
			UIManager.InitCanvases(rootUiGameObject.transform);
		}

		/// <summary>
		/// The splash stays up through bootstrap, and both handlers unsubscribe themselves in the
		/// completion handler.
		/// </summary>
		private void Start()
		{
			UIManager.ShowSplashScreen();

			BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
			BootstrapManager.BootstrapError += BootstrapManagerOnBootstrapError;
			BootstrapManager.Bootstrap();
		}

		private void BootstrapManagerOnBootstrapComplete()
		{
			BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;
			BootstrapManager.BootstrapError -= BootstrapManagerOnBootstrapError;

			Debug.Log("[OutpostApp.OnBootstrapManagerComplete] bootstrap complete");

			Bootstrapped = true;

			// Both named reminders are cancelled first, and TryScheduleReminderLocalNotifications
			// then decides whether to schedule them again.
			NotificationManager.CancelReminderLocalNotification("short_reminder_notification");
			NotificationManager.CancelReminderLocalNotification("long_reminder_notification");
			NotificationManager.TryScheduleReminderLocalNotifications();

			// No user name set, show tutorial splash
			if (string.IsNullOrEmpty(AppUser.Instance.Name))
			{
				var tutorialPanelView = UIManager.ShowTutorialSplashScreen();
				// The splash is left visible here, because the name flow continues through a
				// loading panel and the popup chain below.
				tutorialPanelView.Complete += TutorialSplashPanelOnComplete;
			}
			else
			{
				// Tutorial not complete, load game
				if (!AppUser.Instance.TutorialComplete)
				{
					// Returns before HideSplashScreen, because the game-scene switch hides the
					// splash once its loading panel has faded in.
					SwitchScene(OutpostScene.Game, new GameSceneData(Senso.Model.GameMode.Tutorial, Senso.Model.GameUserMode.Player));
					return;
				}

				// Tutorial was complete, play music
				OutpostAudioManager.PlayMusic("menu_music", 0f);
			}

			UIManager.HideSplashScreen();
		}

		/// <summary>
		/// The new-user flow runs tutorial splash done, then loading panel faded in, then name
		/// popup shown and tutorial splash hidden, then name chosen.
		/// </summary>
		private void TutorialSplashPanelOnComplete(TutorialSplashPanelView source)
		{
			var loadingPanelView = UIManager.ShowLoadingPanel(null, UILayer.Foreground, true, false);
			loadingPanelView.FadeIn += UserNameSelectionLoadingPanelViewOnFadeIn;
		}

		private void UserNameSelectionLoadingPanelViewOnFadeIn(LoadingPanelView source)
		{
			// Each step unsubscribes itself, so the chain runs once even if this panel fades in
			// again.
			source.FadeIn -= UserNameSelectionLoadingPanelViewOnFadeIn;

			var userNameSelectionPopup = UIManager.ShowUserNameSelectionPopup();
			userNameSelectionPopup.Complete += UserNameSelectionPopupOnComplete;

			UIManager.HideTutorialSplashScreen();
		}

		/// <summary>
		/// With the tutorial already complete, the loading panel and splash are hidden and menu
		/// music starts; otherwise the game scene's loading flow takes over.
		/// </summary>
		private void UserNameSelectionPopupOnComplete(UserNameSelectionPopupView source, string userName)
		{
			source.Complete -= UserNameSelectionPopupOnComplete;

			AppUser.Instance.SetName(userName, true);

			// Tutorial not complete, load game
			if (!AppUser.Instance.TutorialComplete)
			{
				SwitchScene(OutpostScene.Game, new GameSceneData(Senso.Model.GameMode.Tutorial, Senso.Model.GameUserMode.Player));
			}
			else
			{
				UIManager.HideLoadingPanel(true);
				UIManager.HideSplashScreen();
				OutpostAudioManager.PlayMusic("menu_music", 0f);
			}
		}

		private void BootstrapManagerOnBootstrapError(BootstrapStep step, string error)
		{
			Debug.LogError($"[OutpostApp.OnBootstrapManagerError] error {error} on step {step}");

			// The popup cannot be closed normally, but if it closes the app quits; choosing its
			// option retries the bootstrap instead.
			var popupView = UIManager.ShowPopup("general_error_title".ToLocale(), "general_error_body".ToLocale(), new[] { "option_accept".ToLocale() });
			// The failing step travels on the popup so the option handler knows where to resume.
			popupView.ExtraData = step;
			popupView.DisableClose();
			popupView.Closed += source => Application.Quit();
			popupView.OptionSelected += ErrorPopupViewOnOptionSelected;
		}

		private void ErrorPopupViewOnOptionSelected(PopupView popupView, uint optionIndex)
		{
			// The handler unsubscribes so the retry starts once, then bootstrap resumes from the
			// step before the failed one; a failure at step value 3 restarts at 2.
			popupView.OptionSelected -= ErrorPopupViewOnOptionSelected;

			// Go back one step in bootstrap and try again
			BootstrapManager.BootstrapFrom((BootstrapStep)popupView.ExtraData - 1);
		}
		
		/// <summary>
		/// LoadSceneData is replaced even when the requested scene is already current. Main is set
		/// up immediately, while Game waits for a loading panel to fade in.
		/// </summary>
		public void SwitchScene(OutpostScene scene, ISceneData sceneData)
		{
			OutpostModel.LoadSceneData = sceneData;

			if (CurrentScene != scene)
			{
				CurrentScene = scene;

				switch (scene)
				{
					case OutpostScene.Main:
					{
						// Destroy all other scenes
						for (var i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
						{
							// Every loaded scene not named Main is disabled through the wrapper
							// and then unloaded asynchronously.
							var iScene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
							if (iScene.name != "Main")
							{
								SceneManager.DisableScene(iScene);
								UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(iScene);
							}
						}

						// Re-enable scene
						SceneManager.EnableScene(0);
						// The scene at index 0 is re-enabled and made active, undoing the
						// DisableScene(0) in OnGameSceneLoadProgress.
						UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneAt(0));

						OutpostAudioManager.StopMusic(0f);
						OutpostAudioManager.PlayMusic("menu_music", 0f);
						break;
					}

					case OutpostScene.Game:
					{
						// Global-layer loading panel; the load itself starts only from its FadeIn
						// event, so the scene swap happens behind it.
						var loadingPanelView = UIManager.ShowLoadingPanel(LocalisationManager.GetLocale("loading_game_player"), UILayer.Global, true, true);
						loadingPanelView.FadeIn += SwitchToGameSceneLoadingPanelViewOnFadeIn;
						break;
					}
				}
			}
			else
			{
				Debug.LogWarning($"[OutpostApp.SwitchScene] {CurrentScene} is already the current scene");
			}
		}

		private void SwitchToGameSceneLoadingPanelViewOnFadeIn(LoadingPanelView source)
		{
			source.FadeIn -= SwitchToGameSceneLoadingPanelViewOnFadeIn;
			// The splash is hidden only now, once the panel fully covers the screen.
			UIManager.HideSplashScreen();
			
			StartCoroutine(ClearResourcesAndLoadGameScene());
		}

		/// <summary>
		/// Waits end of frame by end of frame until the asset unload finishes, forces a collection,
		/// stops the music, then starts the additive game-scene load with its two callbacks.
		/// </summary>
		private System.Collections.IEnumerator ClearResourcesAndLoadGameScene()
		{
			// Unload all unused assets and perform garbage collection
			var unloadUnusedAssetsAsyncOperation = Resources.UnloadUnusedAssets();
			while (!unloadUnusedAssetsAsyncOperation.isDone)
			{
				yield return new WaitForEndOfFrame();
			}
			GC.Collect();
			
			// Stop menu music 
			OutpostAudioManager.StopMusic(0.5f);
			
			// The load is additive, so Main stays loaded; the progress callback disables it just
			// before activation.
			SceneManager.LoadSceneAsync((int) OutpostScene.Game, UnityEngine.SceneManagement.LoadSceneMode.Additive, false, OnGameSceneLoadComplete, OnGameSceneLoadProgress);
		}

		/// <summary>
		/// Sets the game scene active explicitly once loading completes, looking it up by build
		/// index.
		/// </summary>
		private void OnGameSceneLoadComplete(UnityEngine.SceneManagement.Scene scene)
		{
			// Fix scene issue where sometimes the game scene isn't set to be the active scene
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex((int) OutpostScene.Game));
		}
		
		private void OnGameSceneLoadProgress(float progress, AsyncOperation asyncOperation)
		{
			// Unity holds async load progress at 0.9 while activation is not allowed, so reaching
			// 0.9 means the data is loaded; Main at index 0 is then disabled and activation
			// permitted.
			if (progress < 0.9f)
			{
				return;
			}

			SceneManager.DisableScene(0);
			
			asyncOperation.allowSceneActivation = true;
		}

		private void Update()
		{
			// Android's back button arrives in Unity as Escape, so both go to the back-button
			// manager.
			if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
			{
				AndroidBackButtonManager.ProcessBackButton();
			}
		}

		private void OnApplicationPause(bool isPaused)
		{
			Debug.LogWarning($"[OutpostApp.OnApplicationPause] paused: {isPaused}");

			// The pause is sent through both mechanisms, EventManager listeners and Pause
			// subscribers alike.
			EventManager.Dispatch(this, EventApplicationPause, isPaused, null);
			Pause?.Invoke(this, isPaused);
		}

		private void OnApplicationQuit()
		{
			// The quit is broadcast the same way as a pause: EventManager first, then the Quit
			// event.
			EventManager.Dispatch(this, EventApplicationQuit, null, null);
			Quit?.Invoke(this);
		}
	}
}
