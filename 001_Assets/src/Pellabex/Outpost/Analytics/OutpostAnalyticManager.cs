/*
 * Turns game and app activity into named events for the shared analytics logger. Init attaches a
 * user-property processor to AnalyticManager and subscribes three handlers to BootstrapManager's
 * C# events. It registers most of the other handlers on EventManager under string keys. Each
 * handler reads the sender and the two untyped payload slots and makes one LogEvent call with
 * alternating key and value arguments. Many handlers pick a "First…" or a regular event name from
 * the user's tutorial flag, so runs before the tutorial is finished are counted apart. The only
 * shared state is the matchmaking start time: the matchmaking-start handler writes it and the
 * deploy-screen handler reads it.
 */
using System;
using System.Collections.Generic;
using Firebase.Analytics;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Analytics;
using Pellabex.Parzival.Event;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pellabex.Outpost.Analytics
{
    /// <summary>
    /// All members are static, so an instance of this class holds no state of its own.
    /// </summary>
    public class OutpostAnalyticManager
    {
        #region Event keys
        
        /// <summary>
        /// These strings are the event names passed to AnalyticManager.LogEvent, so changing a
        /// value changes the name every later event is logged under. Handlers pick the First…
        /// variants while the user's TutorialComplete flag is false; for bootstrap steps they go by
        /// BootstrapManager.IsFirstInit instead.
        /// </summary>
        public const string FirstBootstrapStep = "FirstBootstrapStep";
        public const string BootstrapStep = "BootstrapStep";
        public const string BootstrapComplete = "BootstrapComplete";
        public const string BootstrapError = "BootstrapError";
        public const string FirstBootstrapComplete = "FirstBootstrapComplete";
        
        public const string PushNotificationToken = "PushNotificationToken";
        public const string PushNotificationMessage = "PushNotificationMessage";
        public const string RequestNotifiationPermision = "RequestNotificationPermision";
        public const string SceneChanged = "SceneChanged";
        public const string PanelNavigation = "PanelNavigation";
        public const string WebServiceError = "WebServiceError";

        public const string RewardUnlock = "RewardUnlock";
        public const string RewardUnlockError = "RewardUnlockError";
        public const string RewardForceCost = "RewardForceCost";
        public const string RewardForceCostError = "RewardForceCostError";
        public const string RewardForce = "RewardForce";
        public const string RewardForceError = "RewardForceError";
        public const string RewardOpen = "RewardOpen";
        public const string RewardOpenError = "RewardOpenError";

        public const string MercenaryUpgrade = "MercenaryUpgrade";

        public const string MercenarySelectionClosed = "MercenarySelectionClosed";
        public const string MercenarySelectionAccepted = "MercenarySelectionAccepted";
        public const string FirstMatchmakingComplete = "FirstMatchmakingComplete";
        public const string FirstMatchmakingStarted = "FirstMatchmakingStarted";
        public const string MatchmakingStarted = "MatchmakingStarted";
        public const string MatchmakingComplete = "MatchmakingComplete";
        public const string MatchmakingError = "MatchmakingError";
        public const string FirstDeployScreen = "FirstDeployScreen";
        public const string DeployScreen = "DeployScreen";
        public const string TCPFallback = "TCPFallback";
        public const string GameExit = "GameExit";
        public const string GameCancel = "GameCancel";
        public const string GameMatchmakingComplete = "GameMatchmakingComplete";
        public const string FirstGameStart = "FirstGameStart";
        public const string GameStart = "GameStart";
        public const string FirstGameResult = "FirstGameResult";
        public const string GameResult = "GameResult";
        public const string GameEnd = "GameEnd";

        public const string ChatMessage = "ChatMessage";
        public const string TeamBet = "TeamBet";
        public const string DeathBet = "DeathBet";
        public const string DeathBetResult = "DeathBetResult";
            
        public const string WeaponFire = "WeaponFire";

        public const string FirstUserDeath = "FirstUserDeath";
        public const string UserDeath = "UserDeath";
        public const string GameQuit = "GameQuit";
        public const string FirstGameQuit = "FirstGameQuit";
        public const string GamePause = "GamePause";
        public const string FirstGamePause = "FirstGamePause";
        public const string PlayAgain = "PlayAgain";
        public const string NewsOpen = "NewsOpen";
        public const string QuestOpenPanel = "QuestOpenPanel";
        public const string QuestClaim = "QuestClaim";
        public const string QuestSkip = "QuestSkip";
        public const string QuestForceSkip = "QuestForceSkip";
        public const string QuestRenew = "QuestRenew";
        public const string TutorialPanel = "TutorialPanel";
        public const string TutorialTarget = "TutorialTarget";
        public const string UserNamePopup = "UserNamePopup";
        public const string UserNameSelected = "UserNameSelected";
        public const string UserUpgrade = "UserUpgrade";
        public const string SwitchLanguage = "SwitchLanguage";
        public const string SwitchJoystick = "SwitchJoystick";
        
        public const string ClientDisconnected = "ClientDisconnected";
        
        #endregion

        /// <summary>
        /// Written when matchmaking starts and read when the deploy screen appears. Until the first
        /// start event it holds default(DateTime). Each new start overwrites it, so the deploy
        /// duration is measured from the most recent start.
        /// </summary>
        private static DateTime matchmakingStartTime;
        
        /// <summary>
        /// Must run before the events it listens to are raised, or those events are not logged. The
        /// BootstrapManager subscriptions use +=, which adds another delegate on each call, so
        /// calling Init twice would log each bootstrap event twice.
        /// </summary>
        public static void Init()
        {
            // Installs PropertyProcessor so the current user's stats can be added to event data.
            AnalyticManager.SetCustomPropertyProcessor(PropertyProcessor);
            
            BootstrapManager.BootstrapProgress += BootstrapManagerOnBootstrapProgress;
            BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
            BootstrapManager.BootstrapError += BootstrapManagerOnBootstrapError;

            // Every EventManager handler below has the (source, data0, data1) signature. What the
            // two data slots hold depends on the code raising the event, and each handler either
            // casts them or forwards them unchanged.
            EventManager.On("NotificationManager.PushNotificationToken", OnNotificationManagerPushNotificationToken);
            EventManager.On("NotificationManager.PushNotificationMessage", OnNotificationManagerPushNotificationMessage);
            EventManager.On("NotificationManager.RequestNotificationPermission",
                OnNotificationManagerRequestNotificationRequest);
            
            EventManager.On("OutpostApp.SceneChange", OnOutpostAppSceneChange);
            EventManager.On("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.On("WebServiceManager.RequestError", OnWebServiceManagerRequestError);
            EventManager.On("UserNameSelectionPopupView.UserNamePopup", OnUserNamePopup);
            EventManager.On("UserNameSelectionPopupView.UserNameSelected", OnUserNameSelected);
            EventManager.On("MercenaryInfoPopupView.UpgradeUser", OnUserUpgrade);

            EventManager.On("RewardManager.RewardUnlock", OnRewardManagerRewardUnlock);
            EventManager.On("RewardManager.RewardUnlockError", OnRewardManagerRewardUnlockError);
            EventManager.On("RewardManager.RewardForceCost", OnRewardManagerRewardForceCost);
            EventManager.On("RewardManager.RewardForceCostError", OnRewardManagerRewardForceCostError);
            EventManager.On("RewardManager.RewardForce", OnRewardManagerRewardForce);
            EventManager.On("RewardManager.RewardForceError", OnRewardManagerRewardForceError);
            EventManager.On("RewardManager.RewardOpen", OnRewardManagerRewardOpen);
            EventManager.On("RewardManager.RewardOpenError", OnRewardManagerRewardOpenError);
            
            EventManager.On("MercenaryInfoPopupView.UpgradeMercenary", OnMercenaryInfoPopupViewUpgrade);
            EventManager.On("MercenarySelectionPanelView.Closed", OnMercenarySelectionPanelViewClosed);
            EventManager.On("MercenarySelectionPanelView.Accepted", OnMercenarySelectionPanelViewAccepted);
            
            EventManager.On("MatchmakingManager.MatchmakingStarted", OnMatchmakingManagerMatchmakingStarted);
            EventManager.On("MatchmakingManager.MatchmakingComplete", OnMatchmakingManagerMatchmakingComplete);
            EventManager.On("MatchmakingManager.MatchmakingError", OnMatchmakingManagerMatchmakingError);
            EventManager.On("MapDeployPanelView.DeployScreen", OnMapDeployPanelDeployScreen);
            EventManager.On("GameMessageProcessor.EventTCPFallback", OnGameMessageProcessorTCPFallback);
            EventManager.On("GameUIView.Exit", OnGameUIVIewExit);
            EventManager.On("GameMessageProcessor.GameCancel", OnGameMessageProcessorGameCancel);
            EventManager.On("GameMessageProcessor.MatchmakingComplete", OnGameMessageProcessorMatchmakingComplete);
            EventManager.On("GameMessageProcessor.GameStart", OnGameMessageProcessorGameStart);
            EventManager.On("GameMessageProcessor.GameResult", OnGameMessageProcessorGameResult);
            EventManager.On("GameMessageProcessor.GameEnd", OnGameMessageProcessorGameEnd);

            EventManager.On("MercenaryMessageProcessor.EventOnUserDeath", OnMercenaryMessageProcessorUserDeath);
            
            EventManager.On("ObserverMessageProcessor.ChatMessage", OnObserverMessageProcessorChatMessage);
            EventManager.On("ObserverMessageProcessor.TeamBet", OnObserverMessageProcessorTeamBet);
            EventManager.On("ObserverMessageProcessor.DeathBet", OnObserverMessageProcessorDeathBet);
            EventManager.On("ObserverMessageProcessor.DeathBetResult", OnObserverMessageProcessorDeathBetResult);

            EventManager.On("GameController.GamePause", OnGameControllerGamePause);
            EventManager.On("GameController.GameQuit", OnGameControllerGameQuit);
            EventManager.On("GameController.PlayAgain", OnGameControllerPlayAgain);

            EventManager.On("NewsPanelView.Open", OnNewsPanelViewOpen);
            // The quest events put the QuestItemView itself in data0, not the quest.
            EventManager.On("Quests.OpenPanel", OnQuestOpenPanel);
            EventManager.On("Quests.Claim", OnQuestClaim);
            EventManager.On("Quests.Skip", OnQuestSkip);
            EventManager.On("Quests.ForceSkip", OnQuestForceSkip);
            EventManager.On("Quests.Renew", OnQuestRenew);

            EventManager.On("TutorialSplashPanelView.TutorialPanelNext", TutorialPanelOnNext);
            EventManager.On("TutorialSplashPanelView.TutorialTargetNext", TutorialTargetOnNext);

            EventManager.On("SettingPanelView.SwitchLanguage", OnSettingPanelViewSwitchLanguage);
            EventManager.On("SettingPanelView.SwitchJoystick", OnSettingPanelViewSwitchJoystick);

            // Here the sender object carries the data, not the payload slots.
            EventManager.On("TatamiClient.EventDisconnected", OnTatamiClientDisconnected);
        }

        /// <summary>
        /// Writes the current user's stats into eventData under "u:" keys. The indexer overwrites
        /// any existing key of the same name instead of throwing. Each value is stored as a string:
        /// a Level of 7 becomes "7", and TutorialComplete becomes "True" or "False".
        /// </summary>
        private static void PropertyProcessor(IDictionary<string, object> eventData)
        {
            // While no user exists the dictionary is left untouched, so early events carry none of
            // these properties.
            if (AppUser.Instance == null) return;

            var user = AppUser.Instance;
            
            eventData["u:xp"] = user.Xp.ToString();
            eventData["u:level"] = user.Level.ToString();
            eventData["u:elo"] = user.Elo.ToString();
            eventData["u:arena"] = user.ArenaIndex.ToString();
            eventData["u:soft"] = user.SoftCurrency.ToString();
            eventData["u:hard"] = user.HardCurrency.ToString();
            eventData["u:tut"] = user.TutorialComplete.ToString();

        }
        private static void BootstrapManagerOnBootstrapProgress(BootstrapStep step, float time)
        {
            // Uses BootstrapManager.IsFirstInit, not the tutorial flag: when it is true the step
            // is logged as FirstBootstrapStep. The step and its time go through unchanged.
            var eventName = BootstrapManager.IsFirstInit ? FirstBootstrapStep : BootstrapStep;
            
            AnalyticManager.LogEvent(eventName, false,
                "step", step,
                "time", time);
        }

        private static void BootstrapManagerOnBootstrapComplete()
        {
            // AppUser.Instance is read without a null check, so the user must exist when bootstrap
            // completes. A user who has not finished the tutorial gets FirstBootstrapComplete.
            string eventName = AppUser.Instance.TutorialComplete ? BootstrapComplete : FirstBootstrapComplete;
            // Records Unity's SystemInfo hardware and graphics details together in one event.
            AnalyticManager.LogEvent(eventName, true,
                "supportsInstancing", SystemInfo.supportsInstancing,
                "deviceModel", SystemInfo.deviceModel,
                "deviceName", SystemInfo.deviceName,
                "graphicsDeviceId", SystemInfo.graphicsDeviceID,
                "graphicsDeviceName", SystemInfo.graphicsDeviceName,
                "graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion,
                "graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor,
                "graphicsDeviceVendorId", SystemInfo.graphicsDeviceVendorID,
                "graphicsShaderLevel", SystemInfo.graphicsShaderLevel
            );
        }

        private static void BootstrapManagerOnBootstrapError(BootstrapStep step, string error)
        {
            // Logged under one name whether or not this is the first run; the step and the error
            // text identify the failure.
            AnalyticManager.LogEvent(BootstrapError, true, 
                "step", step,
                "error", error);
        }

        private static void OnNotificationManagerPushNotificationToken(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(PushNotificationToken, true);
        }

        private static void OnNotificationManagerPushNotificationMessage(object source, object data0, object data1)
        {
            // A payload that is not a string becomes null through 'as', so the id is logged as
            // null instead of throwing.
            var eventData = data0 as string;
            AnalyticManager.LogEvent(PushNotificationMessage, true,
                "id", eventData);
        }

        private static void OnNotificationManagerRequestNotificationRequest(object source, object data0, object data1)
        {
            var eventData = data0 as string;
            // data1 is unboxed with (long), so it must be a boxed long. A boxed int or a null
            // would throw here, and the event would not be logged.
            AnalyticManager.LogEvent(RequestNotifiationPermision, true,
                "response", eventData,
                "utcDate", (long)data1);
        }

        private static void OnOutpostAppSceneChange(object source, object data0, object data1)
        {
            // Only the build index of data1 is used, and data1 must be a boxed Scene because
            // unboxing null throws. Scenes other than Main and Game fall through the switch and
            // log nothing.
            switch (((Scene)data1).buildIndex)
            {
                case (int)OutpostScene.Main:
                    // The cast assumes OutpostModel.LoadSceneData holds the data type that matches
                    // the scene just loaded; any other type throws InvalidCastException.
                    var mainSceneData = (MainSceneData)OutpostModel.LoadSceneData;
                    AnalyticManager.LogEvent(SceneChanged, false,
                        "scene", "main",
                        "exitMode", mainSceneData.GameControllerExitMode);
                break;
                case (int)OutpostScene.Game:
                    var gameSceneData = (GameSceneData)OutpostModel.LoadSceneData;
                    AnalyticManager.LogEvent(SceneChanged, false,
                        "scene", "game",
                        "gameMode", gameSceneData.GameMode,
                        "userMode", gameSceneData.GameUserMode);
                break;
            }
        }

        private static void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            // The panel identifiers go through unconverted: data0 is the old panel and data1 the
            // new one.
            AnalyticManager.LogEvent(PanelNavigation, false,
                "old", data0,
                "new", data1);
        }

        private static void OnWebServiceManagerRequestError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(WebServiceError, false,
                "error", data0,
                "code", data1);
        }

        private static void OnUserNamePopup(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(UserNamePopup, true);
        }

        private static void OnUserNameSelected(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(UserNameSelected, true);
        }
        
        private static void OnUserUpgrade(object source, object data0, object data1)
        {
            // data0.ToString() throws on a null payload, so the sender must always supply the
            // level.
            AnalyticManager.LogEvent(UserUpgrade, false,
                "level", data0.ToString());
        }
        
        private static void OnRewardManagerRewardUnlock(object source, object data0, object data1)
        {
            // The reward, mercenary and quest handlers all follow this pattern. An 'as' cast gives
            // null for a missing or wrongly typed payload, and then nothing is logged. The
            // matching error handlers forward data0 without any check.
            var eventData = data0 as RewardUnlockResponse;
            if (eventData != null)
            {
                AnalyticManager.LogEvent(RewardUnlock, false,
                    "rewardId", eventData.Reward.RewardId);
            }
        }

        private static void OnRewardManagerRewardUnlockError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardUnlockError, false,
                "error", data0);
        }

        private static void OnRewardManagerRewardForceCost(object source, object data0, object data1)
        {
            var eventData = data0 as RewardForceCostResponse;
            if (eventData != null)
            {
                AnalyticManager.LogEvent(RewardForceCost, false,
                    "cost", eventData.HardCurrencyCost);
            }
        }

        private static void OnRewardManagerRewardForceCostError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardForceCostError, false,
                "error", data0);
        }

        private static void OnRewardManagerRewardForce(object source, object data0, object data1)
        {
            var eventData = data0 as RewardForceResponse;
            if (eventData != null)
            {
                // Both the reward id and the hard-currency cost come from the force response
                // itself.
                AnalyticManager.LogEvent(RewardForce, false,
                    "rewardId", eventData.RewardId,
                    "cost", eventData.HardCurrencyCost);
            }
        }

        private static void OnRewardManagerRewardForceError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardForceError, false,
                "error", data0);
        }

        private static void OnRewardManagerRewardOpen(object source, object data0, object data1)
        {
            var eventData = data0 as RewardOpenResponse;
            if (eventData != null)
            {
                AnalyticManager.LogEvent(RewardOpen, false,
                    "rewardId", eventData.RewardId);
            }
        }

        private static void OnRewardManagerRewardOpenError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardOpenError, false,
                "error", data0);
        }
        
        private static void OnMercenaryInfoPopupViewUpgrade(object source, object data0, object data1)
        {
            var eventData = data0 as MercenaryUpgradeResponse;
            if (eventData != null)
            {
                // Logs the mercenary's class and level as they appear in the upgrade response.
                AnalyticManager.LogEvent(MercenaryUpgrade, false,
                    "classId", eventData.Mercenary.ClassId,
                    "level", eventData.Mercenary.Level);
            }
        }
        
        private static void OnMercenarySelectionPanelViewClosed(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(MercenarySelectionClosed, false);
        }

        private static void OnMercenarySelectionPanelViewAccepted(object source, object data0, object data1)
        {
            // The class comes from the user's current selection, not from the payload. It is
            // whatever SelectedMercenary holds when the event fires.
            AnalyticManager.LogEvent(MercenarySelectionAccepted, false,
                "classId", AppUser.Instance.SelectedMercenary.ClassId);
        }

        private static void OnMatchmakingManagerMatchmakingStarted(object source, object data0, object data1)
        {
            // The start time is stored before logging so the deploy-screen handler can measure the
            // wait. For example, a user with TutorialComplete false gets FirstMatchmakingStarted.
            var eventName = AppUser.Instance.TutorialComplete ? MatchmakingStarted : FirstMatchmakingStarted;
            matchmakingStartTime = DateTime.UtcNow;
            AnalyticManager.LogEvent(eventName, true);
        }
        
        private static void OnMatchmakingManagerMatchmakingComplete(object source, object data0, object data1)
        {
            var eventName = AppUser.Instance.TutorialComplete ? MatchmakingComplete : FirstMatchmakingComplete;
            AnalyticManager.LogEvent(eventName, true,
                "error", data0,
                "code", data1);
        }

        private static void OnMatchmakingManagerMatchmakingError(object source, object data0, object data1)
        {
            // Always logged as MatchmakingError; unlike its neighbours it has no first-run
            // variant.
            AnalyticManager.LogEvent(MatchmakingError, true,
                "error", data0);
        }

        private static void OnMapDeployPanelDeployScreen(object source, object data0, object data1)
        {
            var eventName = AppUser.Instance.TutorialComplete ? DeployScreen : FirstDeployScreen;
            // Gives whole seconds since the last matchmaking start, rounded up: a 12.3 s wait logs
            // 13. If no start has been recorded, the subtraction is from default(DateTime) and the
            // result is very large.
            var duration = Math.Ceiling(DateTime.UtcNow.Subtract(matchmakingStartTime).TotalSeconds);
            AnalyticManager.LogEvent(eventName, true,
                "duration", duration);
        }

        /// <summary>
        /// Logged with no properties of its own; it is separate from the GameQuit event raised by
        /// GameController.
        /// </summary>
        private static void OnGameUIVIewExit(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(GameExit, false);
        }

        private static void OnGameMessageProcessorTCPFallback(object source, object data0, object data1)
        {
            // Only the fact that the fallback happened is counted.
            AnalyticManager.LogEvent(TCPFallback, true);
        }

        private static void OnGameMessageProcessorGameCancel(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(GameCancel, true);
        }

        private static void OnGameMessageProcessorMatchmakingComplete(object source, object data0, object data1)
        {
            // This is separate from the MatchmakingManager event handled above. It comes from the
            // game message processor and logs data0 under the key observed.
            AnalyticManager.LogEvent(GameMatchmakingComplete, true,
                "observed", data0);
        }

        private static void OnGameMessageProcessorGameStart(object source, object data0, object data1)
        {
            var eventName = AppUser.Instance.TutorialComplete ? GameStart : FirstGameStart;
            AnalyticManager.LogEvent(eventName, true);
        }

        private static void OnGameMessageProcessorGameResult(object source, object data0, object data1)
        {
            // Logs the same event in three shapes. A successful player game logs the full
            // mercenary and weapon stats, a successful non-player game logs only success and
            // duration, and a failed game logs only success=false. A payload of any other type
            // logs nothing.
            var eventData = data0 as GameResultAnalyticData;
            if (eventData != null)
            {
                var eventName = AppUser.Instance.TutorialComplete ? GameResult : FirstGameResult;
                if (eventData.Success)
                {
                    if (eventData.PlayerMode)
                    {
                        // MercenaryRank is sent as its ToString() text; the other values are
                        // passed as their own types.
                        AnalyticManager.LogEvent(eventName, true,
                            "success", eventData.Success,
                            "duration", eventData.GameDuration,
                            "userLevel", eventData.UserLevel,
                            "mClassId", eventData.MercenaryClassId,
                            "mLevel", eventData.MercenaryLevel,
                            "mMedals", eventData.MercenaryMedals,
                            "mRank", eventData.MercenaryRank.ToString(),
                            "kills", eventData.Kills,
                            "weaponId", eventData.LastWeaponId,
                            "ammo", eventData.LastAmmoAmount
                        );
                    }
                    else
                    {
                        AnalyticManager.LogEvent(eventName, true, 
                            "success", true,
                            "duration", eventData.GameDuration
                        );
                    }
                    
                }
                else
                {
                    AnalyticManager.LogEvent(eventName, true, 
                        "success", false
                    );
                }
                
            }
        }

        private static void OnGameMessageProcessorGameEnd(object source, object data0, object data1)
        {
            // data0 is forwarded as the success value without a type check.
            AnalyticManager.LogEvent(GameEnd, true,
                "success", data0);
        }

        private static void OnMercenaryMessageProcessorUserDeath(object source, object data0, object data1)
        {
            // data0 is logged under the key storm, with the name chosen from the tutorial flag.
            var eventName = AppUser.Instance.TutorialComplete ? UserDeath : FirstUserDeath;
            AnalyticManager.LogEvent(eventName, false,
                "storm", data0);
        }

        private static void OnGameControllerGamePause(object source, object data0, object data1)
        {
            // Uses GameQuitAnalyticData and the same three-way split as the game result handler.
            // The full form adds gameState and leaves out the mercenary level and medals.
            var eventData = data0 as GameQuitAnalyticData;
            if (eventData != null)
            {
                var eventName = AppUser.Instance.TutorialComplete ? GamePause : FirstGamePause;
                if (eventData.Success)
                {
                    if (eventData.PlayerMode)
                    {
                        AnalyticManager.LogEvent(eventName, true,
                            "success", eventData.Success,
                            "duration", eventData.GameDuration,
                            "gameState", eventData.GameState,
                            "userLevel", eventData.UserLevel,
                            "mClassId", eventData.MercenaryClassId,
                            "mRank", eventData.MercenaryRank.ToString(),
                            "kills", eventData.Kills,
                            "weaponId", eventData.LastWeaponId,
                            "ammo", eventData.LastAmmoAmount
                            );
                    }
                    else
                    {
                        AnalyticManager.LogEvent(eventName, true,
                            "success", true,
                            "duration", eventData.GameDuration);
                    }
                }
                else
                {
                    AnalyticManager.LogEvent(eventName, true, 
                        "success", false
                    );
                }
            }
        }

        private static void OnGameControllerGameQuit(object source, object data0, object data1)
        {
            // Branches exactly as OnGameControllerGamePause does; only the event names differ
            // (GameQuit / FirstGameQuit).
            var eventData = data0 as GameQuitAnalyticData;
            if (eventData != null)
            {
                var eventName = AppUser.Instance.TutorialComplete ? GameQuit : FirstGameQuit;
                if (eventData.Success)
                {
                    if (eventData.PlayerMode)
                    {
                        AnalyticManager.LogEvent(eventName, true,
                            "success", eventData.Success,
                            "duration", eventData.GameDuration,
                            "gameState", eventData.GameState,
                            "userLevel", eventData.UserLevel,
                            "mClassId", eventData.MercenaryClassId,
                            "mRank", eventData.MercenaryRank.ToString(),
                            "kills", eventData.Kills,
                            "weaponId", eventData.LastWeaponId,
                            "ammo", eventData.LastAmmoAmount
                        );
                    }
                    else
                    {
                        AnalyticManager.LogEvent(eventName, true,
                            "success", true,
                            "duration", eventData.GameDuration);
                    }
                }
                else
                {
                    AnalyticManager.LogEvent(eventName, true, 
                        "success", false
                        );
                }
            }
        }

        private static void OnGameControllerPlayAgain(object source, object data0, object data1)
        {
            // Both slots are forwarded as they are, under mRank and kills.
            AnalyticManager.LogEvent(PlayAgain, true, 
                "mRank", data0,
                "kills", data1);
        }

        private static void OnObserverMessageProcessorChatMessage(object source, object data0, object data1)
        {
            // These observer events carry no properties of their own; only the fact that they
            // happened is recorded.
            AnalyticManager.LogEvent(ChatMessage, false);
        }
        
        private static void OnObserverMessageProcessorTeamBet(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(TeamBet, false);
        }
        
        private static void OnObserverMessageProcessorDeathBet(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(DeathBet, false);
        }

        private static void OnObserverMessageProcessorDeathBetResult(object source, object data0, object data1)
        {
            // The bet result in data0 is forwarded without conversion.
            AnalyticManager.LogEvent(DeathBetResult, false, 
                "result", data0);
        }

        private static void OnWeaponMessageProcessorWeaponFire(object source, object data0, object data1)
        {
        }

        private static void OnNewsPanelViewOpen(object source, object data0, object data1)
        {
            // Like the other ToString() calls here, this needs a non-null data0.
            AnalyticManager.LogEvent(NewsOpen, false,
                "id", data0.ToString());
        }
        
        private static void OnQuestOpenPanel(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(QuestOpenPanel, false);
        }
        
        private static void OnQuestClaim(object source, object data0, object data1)
        {
            // Reads the id through questView.Quest. A payload that is not a QuestItemView logs
            // nothing.
            var questView = data0 as QuestItemView;
            if (questView != null)
            {
                AnalyticManager.LogEvent(QuestClaim, false,
                    "questId", questView.Quest.QuestId);
            }
        }
            
        private static void OnQuestSkip(object source, object data0, object data1)
        {
            var questView = data0 as QuestItemView;
            if (questView != null)
            {
                AnalyticManager.LogEvent(QuestSkip, false, 
                    "questId", questView.Quest.QuestId);
            }
        }
        
        private static void OnQuestForceSkip(object source, object data0, object data1)
        {
            var questView = data0 as QuestItemView;
            if (questView != null)
            {
                // The cost key takes SkipCostFactor straight from the quest, with no further
                // calculation here.
                AnalyticManager.LogEvent(QuestForceSkip, false,
                    "questId", questView.Quest.QuestId,
                    "cost", questView.Quest.SkipCostFactor);
            }
        }
        
        private static void OnQuestRenew(object source, object data0, object data1)
        {
            var questView = data0 as QuestItemView;
            if (questView != null)
            {
                AnalyticManager.LogEvent(QuestRenew, false,
                    "questId", questView.Quest.QuestId);
            }
        }
        
        private static void TutorialPanelOnNext(object source, object data0, object data1)
        {
            // Tutorial steps pass the panel, or below the target, in data0 unchanged.
            AnalyticManager.LogEvent(TutorialPanel, false,
                "panel", data0);
        }

        private static void TutorialTargetOnNext(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(TutorialTarget, false,
                "target", data0);
        }

        private static void OnSettingPanelViewSwitchLanguage(object source, object data0, object data1)
        {
            // The language id and joystick state are converted with ToString(), so a null data0
            // throws, and a bool true is logged as "True".
            AnalyticManager.LogEvent(SwitchLanguage, true,
                "id", data0.ToString());
        }

        private static void OnSettingPanelViewSwitchJoystick(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(SwitchJoystick, true,
                "isOn", data0.ToString());
        }

        private static void OnTatamiClientDisconnected(object source, object data0, object data1)
        {
            // The disconnected client arrives as source, not in the data slots. Any other sender
            // logs nothing.
            var client = source as TatamiClient;
            if (client != null)
            {
                // Latency fields are included only when AverageLatency is above zero. At zero or
                // below, the event carries just forced and host: an average of 0 gives the short
                // form even when HighLatencyCount is non-zero.
                if (client.AverageLatency > 0)
                {
                    AnalyticManager.LogEvent(ClientDisconnected, true,
                        "forced", data0,
                        "highLatencyCount", client.HighLatencyCount,
                        "averageLatency", client.AverageLatency,
                        "host",client.Host);
                }
                else
                {
                    AnalyticManager.LogEvent(ClientDisconnected, true,
                        "forced", data0,
                        "host",client.Host);
                }
            }
        }
    }
}
