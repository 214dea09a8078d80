/*
 * Static handlers that each take one game server message off a BinaryReader and apply it to the
 * game controller, the game model, the scene view and the UI view. Each handler reads its fields
 * in a fixed order and type, so the read sequence must match what the sender wrote or every later
 * field is misread. The result and end handlers parse JSON into a GameResultResponse, update
 * AppUser (rewards, medals, quests), build panel data through CreateGameResultPanelData and show a
 * result panel whose closing usually calls gameController.Exit. Several handlers finish by
 * dispatching one of the named events below through EventManager with a null sender.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.UI.View;
using UnityEngine;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Reflection;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Outpost.Analytics;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Game;
using Pellabex.Outpost.Net;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Utils;

namespace Pellabex.Outpost.Game.Message
{
    /// <summary>
    /// Has no fields or instance members; all state it touches lives in the objects passed in or in
    /// singletons such as AppUser.Instance, GameController.Instance and
    /// GameResultPanelView.Instance.
    /// </summary>
    public class GameMessageProcessor
    {
        #region Constants

        /// <summary>
        /// Event keys dispatched by the handlers below; EventMatchmakingComplete carries the isV2
        /// flag, EventGameResult carries a GameResultAnalyticData and EventGameEnd carries the
        /// success flag.
        /// </summary>
        public const string EventTCPFallback = "GameMessageProcessor.EventTCPFallback";
        public const string EventGameCancel = "GameMessageProcessor.GameCancel";
        public const string EventMatchmakingComplete = "GameMessageProcessor.MatchmakingComplete";
        public const string EventGameStart = "GameMessageProcessor.GameStart";
        public const string EventGameResult = "GameMessageProcessor.GameResult";
        public const string EventGameEnd = "GameMessageProcessor.GameEnd";

        #endregion

        #region Public methods

        /// <summary>
        /// Reads nothing from the reader; it only logs and broadcasts that the connection fell back
        /// to TCP.
        /// </summary>
        public static void ProcessTCPFallbackMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            Debug.LogWarning("[GameMessageProcessor.ProcessTCPFallbackMessage]");
            EventManager.Dispatch(null, EventTCPFallback);
        }

        /// <summary>
        /// Reads nothing from the reader; the controller is cancelled before the event goes out, so
        /// listeners see it already cancelled.
        /// </summary>
        public static void ProcessCancelMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            gameController.Cancel(false);
            EventManager.Dispatch(null, EventGameCancel);
        }

        public static void ProcessMatchmakingCompleteMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Payload is a bool followed by a single byte, so the start countdown is limited to
            // 0–255.
            bool isV2 = binaryReader.ReadBoolean();
            byte startCountdown = binaryReader.ReadByte();

            // The Ready acknowledgement is sent before the local model is updated or any countdown
            // is shown.
            gameController.TatamiClient.SendReliable(CachedMessageKey.Ready);

            game.ProcessMatchmakingComplete(string.Empty, isV2, startCountdown);

            // A Player gets the countdown on the deploy panel only when that panel exists; every
            // other user mode gets the generic countdown under the observed-game text key.
            if (gameController.GameUserMode == GameUserMode.Player)
            {
                if (gameUIView.MapDeployPanelView != null)
                {
                    gameUIView.MapDeployPanelView.ShowGameStartCountdown(startCountdown);
                }
            }
            else
            {
                gameUIView.ShowCountdown(startCountdown, "observed_game_start_countdown", true);
            }

            EventManager.Dispatch(null, EventMatchmakingComplete, isV2);
        }

        public static void ProcessGameStartMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Payload is one countdown byte, then, for each mercenary, an Int32 index, a Point and
            // a Single view angle. The loop count comes from the local game.Mercenaries.Count, not
            // from the stream, so local and server mercenary counts must match; with 3 local
            // mercenaries it reads exactly 3 triples.
            byte countdown = binaryReader.ReadByte();

            int count = game.Mercenaries.Count;
            int[] mercenaryIndexes = new int[count];
            Senso.Math.Point[] tilePositions = new Senso.Math.Point[count];
            float[] viewAngles = new float[count];
            for (int i = 0; i < count; i++)
            {
                mercenaryIndexes[i] = binaryReader.ReadInt32();
                tilePositions[i] = binaryReader.ReadPoint();
                viewAngles[i] = binaryReader.ReadSingle();
            }

            // In Survival the controller is marked as deploying before the model places
            // mercenaries, so that flag is already set when StartGameInPositions runs.
            if (gameController.GameMode == GameMode.Survival)
            {
                gameController.Deploying = true;
            }

            game.StartGameInPositions(mercenaryIndexes, tilePositions, viewAngles, 0);

            gameView.ShowGameScene();
            gameView.UpdateMercenaries(true);
            gameUIView.ShowEntityStatusView();

            // Deployment is disabled once the game starts, but only if the deploy panel was
            // created.
            if (gameUIView.MapDeployPanelView != null)
            {
                gameUIView.MapDeployPanelView.DisableDeployment();
            }

            if (gameController.GameMode == GameMode.Survival)
            {
                // Without a user mercenary the team score is 0. The second score is the number of
                // alive mercenaries, not a kill total.
                uint teamKillCount = (uint) (gameController.HasUserMercenary ? game.TeamKillCount(gameController.UserMercenary.TeamIndex) : 0);
                uint allKillCount = (uint) game.AliveMercenaryCount();
                gameUIView.SetSurvivalScore(teamKillCount, allKillCount);
            }
            else
            {
                // A zero countdown shows nothing. The loading panel is hidden here only outside
                // Survival.
                if (countdown > 0)
                {
                    gameUIView.ShowCountdown(countdown,
                        gameController.GameUserMode == GameUserMode.Observer
                            ? "observed_game_start_countdown"
                            : "game_start_countdown", true);
                }
                UIManager.HideLoadingPanel();
            }

            // Enable bad connection support
            TatamiClient.EnableBadConnection();

            // The static bad-connection switch above runs whether or not this controller has a
            // client; the per-client latency flag needs the null check.
            if (gameController.TatamiClient != null)
            {
                // Enable average latency message.
                gameController.TatamiClient.AverageLatencyProcessEnabled = true;
            }

            // Static counter, so it keeps counting across every game started in this process.
            GameController.GameStartCount++;
            EventManager.Dispatch(null, EventGameStart);
        }

        /// <summary>
        /// Reads nothing from the reader. The controller state goes to Started first, input is
        /// enabled only when the user controls a mercenary, and the model state is set to Playing
        /// last.
        /// </summary>
        public static void ProcessGameResumeMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            gameController.SetState(GameControllerState.Started);

            if (gameController.HasUserMercenary)
            {
                gameController.GameInputManager.Enable();
            }

            game.State = GameState.Playing;
        }

        public static void ProcessSupplyTeamItemCountMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // All three bytes are read even when the mode is not Supply, so the stream stays
            // aligned whatever the mode.
            byte teamIndex = binaryReader.ReadByte();
            byte itemCount = binaryReader.ReadByte();
            byte maxItemCount = binaryReader.ReadByte();
            // The bar fill is itemCount divided by maxItemCount as a float; for example 3 of 10
            // items gives a score of 3 and a fill of 0.3.
            if (gameController.GameMode == GameMode.Supply)
            {
                switch (gameController.GameUserMode)
                {
                    case GameUserMode.Player:
                    case GameUserMode.Ghost:
                        // Players and ghosts always see their own team on the left, checked
                        // through the GameController singleton rather than the passed controller.
                        if (GameController.Instance.IsUserMercenaryTeam(teamIndex))
                        {
                            gameUIView.SetSupplyLeftScore(itemCount, itemCount / (float) maxItemCount);
                        }
                        else
                        {
                            gameUIView.SetSupplyRightScore(itemCount, itemCount / (float) maxItemCount);
                        }
                        break;

                    case GameUserMode.Observer:
                        // Observers have no own team, so team 0 goes on the left and any other
                        // index on the right.
                        if (teamIndex == 0)
                        {
                            gameUIView.SetSupplyLeftScore(itemCount, itemCount / (float) maxItemCount);
                        }
                        else
                        {
                            // Team index 1
                            gameUIView.SetSupplyRightScore(itemCount, itemCount / (float) maxItemCount);
                        }
                        break;
                }
            }
        }

        public static void ProcessSupplyVictoryTimerStartMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            byte winnerTeamIndex = binaryReader.ReadByte();
            float duration = binaryReader.ReadSingle();
        }

        public static void ProcessSupplyVictoryTimerStopMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Reads nothing from the reader; it only stops the flag animations on the supply score
            // view.
            gameUIView.SupplyScoreView.StopFlagAnimations();
        }

        public static void ProcessGameResultMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Payload is a success bool, then the result JSON string only when success is true,
            // then a stayAsObserver bool and a Single game duration, both read in every case.
            bool showError = false;

            // Success
            bool success = binaryReader.ReadBoolean();
            // GameResultResponse
            string gameResultResponseJSON = success ? binaryReader.ReadString() : string.Empty;
            // Whether to stay an observer or not
            bool stayAsObserver = binaryReader.ReadBoolean();
            // Game duration
            float gameDuration = binaryReader.ReadSingle();

            var appUser = AppUser.Instance;

            // If success is true but the JSON string is empty, none of the inner branches run and
            // showError stays false, so neither a panel nor an error popup appears.
            if (success)
            {
                if (!string.IsNullOrEmpty(gameResultResponseJSON))
                {
                    // The `as` cast yields null if parsing produced nothing or another type, which
                    // leads to the error popup further down.
                    GameResultResponse gameResultResponse =
                        ReflectionUtils.JsonUtilityFromJsonByType(typeof(GameResultResponse),
                            gameResultResponseJSON) as GameResultResponse;
                    if (gameResultResponse != null)
                    {
                        // Null when the response holds no entry for the local user's id; the panel
                        // is still built below, with the user-specific values zeroed.
                        UserGameResultResponseData userGameResultResponseData =
                            gameResultResponse.GetUserGameResultResponseDataForUser(appUser.Id);
                        if (userGameResultResponseData != null)
                        {
                            // The analytics event is sent before the user update, quest and reward
                            // steps below.
                            EventManager.Dispatch(null, EventGameResult,
                                GameResultAnalyticData.FromGameResultReponse(gameDuration, gameResultResponse,
                                    gameController.UserMercenary));

                            // Update user data
                            appUser.ProcessUserUpdateData(userGameResultResponseData.UserUpdateData, true);
                            QuestManager.Instance.ProcessGameResultEvent(new QuestGameResultEventData(userGameResultResponseData), appUser.Quests, gameController.GameMode, userGameResultResponseData.ClassId);

                            // Process rewards
                            if (userGameResultResponseData.HasRewards)
                            {
                                // RewardIds[i] is paired with RewardsData[i] and the loop runs
                                // over RewardsData, so RewardIds needs at least as many entries as
                                // RewardsData.
                                if (userGameResultResponseData.RewardIds.Length > 0 &&
                                    userGameResultResponseData.RewardsData.Length > 0)
                                {
                                    for (int i = 0; i < userGameResultResponseData.RewardsData.Length; i++)
                                    {
                                        appUser.AddPendingReward(userGameResultResponseData.RewardIds[i],
                                            userGameResultResponseData.RewardsData[i]);
                                    }
                                }

                                Debug.LogWarning(string.Format(
                                    "[GameMessageProcessor.ProcessGameResultMessage] {0} pending rewards added",
                                    appUser.PendingRewards.Count));
                            }

                            // Process mercenaries medal updates
                            if (userGameResultResponseData.Mercenaries != null)
                            {
                                // Medal updates for mercenary classes the user does not own are
                                // skipped instead of stopping the loop.
                                foreach (MercenaryMedalData mercenaryMedalData in userGameResultResponseData
                                    .Mercenaries)
                                {
                                    Senso.Model.Bushido.UserMercenary mercenary =
                                        appUser.GetMercenaryByClassId(mercenaryMedalData.ClassId);
                                    if (mercenary == null)
                                    {
                                        continue;
                                    }

                                    mercenary.SetMedals(mercenaryMedalData.Medals, true);
                                }
                            }

                            // Process rewards
                            if (userGameResultResponseData.Rewards != null)
                            {
                                // Each reward in the list is converted and added to the user one
                                // by one.
                                foreach (RewardData rewardData in userGameResultResponseData.Rewards)
                                {
                                    appUser.AddReward(Model.Reward.FromRewardData(rewardData), true);
                                }
                            }

                            // Update roosters
                            QuestPanelView.UpdateRooster(userGameResultResponseData.QuestCompleteCount);
                        }

                        // The result message has no winner field, so 255 (the draw marker used by
                        // CreateGameResultPanelData) is passed and isGameEndMessage is false. The
                        // duration is floored, so 93.7 seconds becomes 93.
                        GameResultPanelData gameResultPanelData = CreateGameResultPanelData(gameResultResponse,
                            false,
                            gameController, (uint) Mathf.FloorToInt(gameDuration), 255);
                        if (gameResultPanelData != null)
                        {
                            // Survival shows its own panel straight away and hides the exit
                            // button; other modes show the standard panel through a coroutine,
                            // here with a delay of 0 so no wait is added.
                            if (gameController.GameMode == GameMode.Survival)
                            {
                                gameUIView.HideExitButton();
                                gameUIView.ShowSurvivalGameResultPanel(gameResultPanelData);
                            }
                            else
                            {
                                float delay = 0;
                                CoroutineManager.Instance.StartExternalCoroutine(
                                    ShowGameResultPanelDelayed(gameController, gameUIView, gameResultPanelData,
                                        stayAsObserver, delay));
                            }
                        }
                        else
                        {
                            Debug.LogError(
                                "[GameMessageProcessor.ProcessGameResultMessage] null gameResultPanelData");
                            showError = true;
                        }
                    }
                    else
                    {
                        Debug.LogError(
                            "[GameMessageProcessor.ProcessGameResultMessage] null gameResultResponse");
                        showError = true;
                    }
                }
            }
            else
            {
                Debug.LogError("[GameMessageProcessor.ProcessGameResultMessage] failure");
                showError = true;
            }

            // The switch to ghost mode happens on every path, including failures, and before the
            // error popup.
            if (stayAsObserver)
            {
                gameController.SwitchToGhostGameUserMode();
            }

            // Unless the user stays as an observer, both closing the popup and picking its single
            // option exit the game, so either way out leaves.
            if (showError)
            {
                var popup = UIManager.ShowErrorPopup("general_error_title".ToLocale(),
                    "game_result_error_body".ToLocale(),
                    new[] { "option_accept".ToLocale() });

                if (!stayAsObserver)
                {
                    popup.Closed += (PopupView source) => { gameController.Exit(); };

                    popup.OptionSelected += (PopupView source, uint index) => { gameController.Exit(); };
                }

                EventManager.Dispatch(null, EventGameResult, GameResultAnalyticData.FromUnsuccessfulGameResultResponse());
            }
        }

        /// <summary>
        /// Waits only when delay is positive. When the user is not staying, any close exits. When
        /// staying, the close exits only if the panel reports watch as false, which leaves the user
        /// in the game to keep watching.
        /// </summary>
        private static IEnumerator ShowGameResultPanelDelayed(GameController gameController,
            GameUIView gameUIView,
            GameResultPanelData gameResultPanelData, bool stayAsObserver, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            var view = gameUIView.ShowGameResultPanel(gameResultPanelData, stayAsObserver);
            if (!stayAsObserver)
            {
                view.Closed += (GameResultPanelView source, bool watch) => { gameController.Exit(); };
            }
            else
            {
                view.Closed += (GameResultPanelView source, bool watch) =>
                {
                    if (!watch)
                    {
                        gameController.Exit();
                    }
                };
            }
        }

        /// <summary>
        /// Payload is a success bool; only on success come the result JSON, the bet JSON and a
        /// winner team byte; the Single duration is read in every case. On failure the winner is
        /// set to 255, the same value that marks a draw.
        /// </summary>
        public static void ProcessGameEndMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            bool showError = false;

            // Success
            bool success = binaryReader.ReadBoolean();
            // GameResultResponse
            string gameResultResponseJSON = success ? binaryReader.ReadString() : string.Empty;
            string userBetResultJSON = success ? binaryReader.ReadString() : string.Empty;
            // Winner team index (255 if equal)
            byte winnerTeamIndex = success ? binaryReader.ReadByte() : (byte) 255;
            // Game duration
            float gameDuration = binaryReader.ReadSingle();

            var appUser = AppUser.Instance;

            if (success)
            {
                // This block repeats the result-message processing of user data, quests, rewards
                // and medals, but here it runs on the final end message.
                if (!string.IsNullOrEmpty(gameResultResponseJSON))
                {
                    GameResultResponse gameResultResponse =
                        ReflectionUtils.JsonUtilityFromJsonByType(typeof(GameResultResponse),
                            gameResultResponseJSON) as GameResultResponse;
                    if (gameResultResponse != null)
                    {
                        UserGameResultResponseData userGameResultResponseData =
                            gameResultResponse.GetUserGameResultResponseDataForUser(appUser.Id);

                        if (userGameResultResponseData != null)
                        {
                            EventManager.Dispatch(null, EventGameResult,
                                GameResultAnalyticData.FromGameResultReponse(gameDuration, gameResultResponse,
                                    gameController.UserMercenary));

                            // Update user data
                            appUser.ProcessUserUpdateData(userGameResultResponseData.UserUpdateData, true);
                            QuestManager.Instance.ProcessGameResultEvent(new QuestGameResultEventData(userGameResultResponseData), appUser.Quests, gameController.GameMode, userGameResultResponseData.ClassId);

                            // Process rewards
                            if (userGameResultResponseData.HasRewards)
                            {
                                if (userGameResultResponseData.RewardIds.Length > 0 &&
                                    userGameResultResponseData.RewardsData.Length > 0)
                                {
                                    for (int i = 0; i < userGameResultResponseData.RewardsData.Length; i++)
                                    {
                                        appUser.AddPendingReward(userGameResultResponseData.RewardIds[i],
                                            userGameResultResponseData.RewardsData[i]);
                                    }
                                }

                                Debug.Log(string.Format(
                                    "[GameMessageProcessor.ProcessGameEndMessage] {0} pending rewards added",
                                    appUser.PendingRewards.Count));
                            }

                            // Process mercenaries medal updates
                            if (userGameResultResponseData.Mercenaries != null)
                            {
                                foreach (MercenaryMedalData mercenaryMedalData in userGameResultResponseData
                                    .Mercenaries)
                                {
                                    Senso.Model.Bushido.UserMercenary mercenary =
                                        appUser.GetMercenaryByClassId(mercenaryMedalData.ClassId);
                                    if (mercenary == null)
                                    {
                                        continue;
                                    }

                                    mercenary.SetMedals(mercenaryMedalData.Medals, true);
                                }
                            }

                            // Process rewards
                            if (userGameResultResponseData.Rewards != null)
                            {
                                foreach (RewardData rewardData in userGameResultResponseData.Rewards)
                                {
                                    appUser.AddReward(Model.Reward.FromRewardData(rewardData), true);
                                }
                            }

                            // Update roosters
                            QuestPanelView.UpdateRooster(userGameResultResponseData.QuestCompleteCount);
                        }

                        // Unlike the result message, the real winner index is passed and
                        // isGameEndMessage is true, so Supply games get a win, loss or draw
                        // outcome.
                        GameResultPanelData gameResultPanelData = CreateGameResultPanelData(gameResultResponse, true,
                            gameController, (uint) Mathf.FloorToInt(gameDuration), winnerTeamIndex);
                        if (gameResultPanelData != null)
                        {
                            if (gameController.GameMode != GameMode.Survival)
                            {
                                // If a result panel is already open, for example from an earlier
                                // result message, no second panel is opened; its Closed event gets
                                // an Exit handler instead, so closing it now leaves even when it
                                // was opened for staying as an observer.
                                if (GameResultPanelView.Instance == null)
                                {
                                    float delay = 0;
                                    CoroutineManager.Instance.StartExternalCoroutine(ShowGameEndPanelDelayed(gameController, gameUIView, gameResultPanelData, delay));
                                }
                                else
                                {
                                    GameResultPanelView.Instance.Closed += (GameResultPanelView view, bool willContinue) => { gameController.Exit(); };
                                }
                            }
                            else
                            {
                                // The Survival panel is shown only if none is open yet; otherwise
                                // nothing else is done here.
                                if (NewSurvivalGameResultPanelView.Instance == null)
                                {
                                    gameUIView.HideExitButton();
                                    gameUIView.ShowSurvivalGameResultPanel(gameResultPanelData);
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError(
                                "[GameMessageProcessor.ProcessGameEndMessage] null gameResultPanelData");
                            showError = true;
                        }
                    }
                    else
                    {
                        Debug.LogError(
                            "[GameMessageProcessor.ProcessGameEndMessage] null gameResultResponse");
                        showError = true;
                    }
                }

                // The bet result is applied whenever its JSON is present on a successful message,
                // whatever happened with the game result above.
                if (!string.IsNullOrEmpty(userBetResultJSON))
                {
                    UserBetResultResponseData userBetResultResponseData =
                        ReflectionUtils.JsonUtilityFromJsonByType(typeof(UserBetResultResponseData),
                            userBetResultJSON) as UserBetResultResponseData;

                    if (userBetResultResponseData != null)
                    {
                        // Update user data
                        appUser.ProcessUserUpdateData(userBetResultResponseData.UserUpdateData, true);
                    }
                }
            }
            else
            {
                Debug.LogError("[GameMessageProcessor.ProcessGameEndMessage] failure");
                showError = true;
            }

            // Set game controller as finished (to handle reconnection)
            gameController.SetState(GameControllerState.Finished);

            // Close connection
            gameController.CloseConnection();

            // Destroy projectiles
            gameView.ClearEntityViews<ProjectileView>();

            // Handle user's mercenaries remaining after game end
            gameView.ProcessMercenaryGameEnd(winnerTeamIndex);

            // Cancel runs after the controller has been marked finished, the connection closed and
            // the projectiles and mercenaries handled, and only when something above failed.
            if (showError)
            {
                gameController.Cancel(false);
            }

            // Dispatched on every path, carrying the raw success flag rather than whether the
            // panel was shown.
            EventManager.Dispatch(null, EventGameEnd, success);
        }

        /// <summary>
        /// Unlike the result-message coroutine, there is no watch option here: any close of the
        /// panel exits the game.
        /// </summary>
        private static IEnumerator ShowGameEndPanelDelayed(
            GameController gameController,
            GameUIView gameUIView,
            GameResultPanelData gameResultPanelData,
            float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            var view = gameUIView.ShowGameResultPanel(gameResultPanelData, false);
            view.Closed += (GameResultPanelView a, bool b) => { gameController.Exit(); };
        }

        /// <summary>
        /// Collects both sides' rows and outcomes and the user's currency, medal and reward
        /// figures. It returns null for GameMode.None and for the Survival cases that should not
        /// get a panel, which makes the callers show an error. The handlers call it after
        /// ProcessUserUpdateData, so the AppUser totals read here are the values after that update.
        /// </summary>
        private static GameResultPanelData CreateGameResultPanelData(
            GameResultResponse gameResultResponse,
            bool isGameEndMessage,
            GameController gameController,
            uint gameDuration,
            byte winnerTeamIndex)
        {
            var appUser = AppUser.Instance;

            // User game result
            var userGameResult = gameResultResponse.GetUserGameResultResponseDataForUser(appUser.Id);

            // Mercenary medals
            bool mercenaryFound = userGameResult != null;
            // The totals and increments come from AppUser and the user's own entry only when that
            // entry exists; otherwise every one of them is 0.
            uint medalCount = mercenaryFound ? appUser.Medals : 0;

            int medalIncrement = mercenaryFound ? userGameResult.MedalIncrement : 0;
            uint victoryRewardPointIncrement =
                mercenaryFound ? userGameResult.VictoryRewardPointIncrement : 0;

            // User soft currency
            uint softCurrencyCount = mercenaryFound ? appUser.SoftCurrency : 0;
            uint softCurrencyIncrement = mercenaryFound ? userGameResult.SoftCurrencyIncrement : 0;

            string rewardid = string.Empty;

            // Picks the first reward whose Type is not "victory"; if there is none, or no list at
            // all, the reward id stays empty.
            if (mercenaryFound && userGameResult.Rewards != null)
            {
                RewardData rewardData = userGameResult.Rewards.ToList().FirstOrDefault(
                    delegate (RewardData rewarddata)
                    {
                        return rewarddata.Type != "victory"; // Filter victory reward
                    });
                
                if (rewardData != null)
                {
                    rewardid = rewardData.RewardId;
                }
            }

            GameResult userGameResultResult = GameResult.None;
            GameResult enemyGameResultResult = GameResult.None;

            // Helper lists
            var userMercenariesData = new List<GameResulMercenaryData>();
            var enemyMercenariesData = new List<GameResulMercenaryData>();

            // Any mode without a case here falls through with empty lists and both outcomes left
            // as None.
            switch (gameController.GameMode)
            {
                case GameMode.None:
                    Debug.LogError("[GameMessageProcessor.CreateGameResultPanelData] Wrong case");
                    return null;

                case GameMode.Supply:
                    // An observer has no team, so the winner team is shown as the first side. With
                    // the result message's 255 no team matches, and every row lands in the enemy
                    // list.
                    int userTeamIndex = gameController.GameUserMode == GameUserMode.Observer
                        ? winnerTeamIndex
                        : gameController.UserTeamIndex;

                    foreach (UserGameResultResponseData userGameResultResponseData in gameResultResponse.Results)
                    {
                        if (userGameResultResponseData.TeamIndex == userTeamIndex)
                        {
                            userMercenariesData.Add(
                                GameResulMercenaryData.FromUserGameResultResponseData(
                                    userGameResultResponseData));
                        }
                        else
                        {
                            enemyMercenariesData.Add(
                                GameResulMercenaryData.FromUserGameResultResponseData(
                                    userGameResultResponseData));
                        }
                    }

                    // Outcomes are set only for the end message; the result message leaves both as
                    // None. For example, with user team 0 and winner 0 the user side is cast from
                    // 1 and the enemy side from -1; with winner 1 it is the other way round.
                    if (isGameEndMessage)
                    {
                        if (winnerTeamIndex == 255)
                        {
                            userGameResultResult = GameResult.Draw;
                            enemyGameResultResult = GameResult.Draw;
                        }
                        else
                        {
                            userGameResultResult =
                                (GameResult) (winnerTeamIndex == userTeamIndex ? 1 : -1);
                            enemyGameResultResult =
                                (GameResult) (winnerTeamIndex != userTeamIndex ? 1 : -1);
                        }
                    }
                    break;

                // In Survival, an observer gets a panel only from the end message, listing the
                // winner team's rows; with 255 it is a draw and normally no team matches.
                case GameMode.Survival:
                    // Observers
                    if (gameController.GameUserMode == GameUserMode.Observer)
                    {
                        // Get current user game results
                        // in Survival mode winners are immediately decided
                        if (isGameEndMessage)
                        {
                            foreach (UserGameResultResponseData data in gameResultResponse.Results)
                            {
                                if (data.TeamIndex == winnerTeamIndex)
                                {
                                    userMercenariesData.Add(
                                        GameResulMercenaryData.FromUserGameResultResponseData(data));
                                }
                            }

                            if (winnerTeamIndex == 255)
                            {
                                userGameResultResult = GameResult.Draw;
                            }
                            else
                            {
                                userGameResultResult = GameResult.Win;
                            }
                        }
                        else
                        {
                            Debug.LogError(
                                "[GameMessageProcessor.CreateGameResultPanelData] observer should not receive game result message");
                            return null;
                        }
                    }
                    // Players
                    else
                    {
                        // User
                        if (userGameResult != null)
                        {
                            // A player with an entry uses the server's own outcome for that entry
                            // and is the only row shown.
                            userGameResultResult = (GameResult) userGameResult.GameResult;
                            userMercenariesData.Add(
                                GameResulMercenaryData.FromUserGameResultResponseData(userGameResult));
                        }
                        // Others
                        else
                        {
                            // A player without an entry is handled like an observer on the end
                            // message, and gets no panel on the result message.
                            if (isGameEndMessage)
                            {
                                foreach (UserGameResultResponseData data in gameResultResponse.Results)
                                {
                                    if (data.TeamIndex == winnerTeamIndex)
                                    {
                                        userMercenariesData.Add(
                                            GameResulMercenaryData.FromUserGameResultResponseData(data));
                                    }
                                }

                                if (winnerTeamIndex == 255)
                                {
                                    userGameResultResult = GameResult.Draw;
                                }
                                else
                                {
                                    userGameResultResult = GameResult.Win;
                                }
                            }
                            else
                            {
                                Debug.LogError(
                                    "[GameMessageProcessor.CreateGameResultPanelData] player should not receive game result message with null userGameResultResponseData");
                                return null;
                            }
                        }
                    }
                    break;
            }

            // Move user to the top of the list
            GameResulMercenaryData userMercenary =
                userMercenariesData.FirstOrDefault(mercenary => mercenary.UserId == appUser.Id);
            // The local user's row, if present, is moved to the front of whichever list holds it.
            // The user list is searched first, then the enemy list.
            if (userMercenary != null)
            {
                userMercenariesData.Remove(userMercenary);
                userMercenariesData.Insert(0, userMercenary);
            }
            else
            {
                userMercenary =
                    enemyMercenariesData.FirstOrDefault(mercenary => mercenary.UserId == appUser.Id);

                if (userMercenary != null)
                {
                    enemyMercenariesData.Remove(userMercenary);
                    enemyMercenariesData.Insert(0, userMercenary);
                }
            }

            // A missing user entry yields a panel with zero increments and mercenaryFound set to
            // false rather than no panel.
            var gameResultPanelData = new GameResultPanelData(gameController.GameMode, userGameResultResult,
                enemyGameResultResult,
                gameDuration, userMercenariesData, enemyMercenariesData, mercenaryFound, medalCount,
                medalIncrement,
                victoryRewardPointIncrement, softCurrencyCount, softCurrencyIncrement, rewardid);
            return gameResultPanelData;
        }

        /// <summary>
        /// Payload is a success bool and, only when true, the bet JSON string; a failure reads
        /// nothing more and shows nothing.
        /// </summary>
        public static void ProcessBetResultMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            var appUser = AppUser.Instance;

            bool success = binaryReader.ReadBoolean();
            if (success)
            {
                string betResultJSON = binaryReader.ReadString();
                if (!string.IsNullOrEmpty(betResultJSON))
                {
                    UserBetResultResponseData betResult =
                        ReflectionUtils.JsonUtilityFromJsonByType(typeof(UserBetResultResponseData),
                            betResultJSON) as UserBetResultResponseData;
                    if (betResult != null)
                    {
                        // The popup body is chosen by the TeamBet flag, with a single accept
                        // option.
                        UIManager.ShowPopup("bet_result_title".ToLocale(),
                            betResult.TeamBet ? "bet_result_success_body".ToLocale() : "bet_result_failure_body".ToLocale(),
                            new[] { "option_accept".ToLocale() });
                    }
                    else
                    {
                        Debug.LogError("[GameMessageProcessor.ProcessBetResultMessage] null betResultResponse");
                    }
                }
            }
        }

        public static void ProcessInitialItemsDeployedMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Reads nothing from the reader and hands straight off to the view.
            gameView.InitialItemsDeployed();
        }

        public static void ProcessEventStartMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Payload is the event id string and an Int32 time, which is read but not used here.
            // An unknown id skips the timer, lighting and shake, but the warning is still hidden.
            string eventId = binaryReader.ReadString();
            int timeLeft = binaryReader.ReadInt32();

            CMEvent cmEvent = ConfigManager.ConfigModel.GetEventById(eventId);
            if (cmEvent != null)
            {
                gameUIView.EventTimerView.Show(cmEvent);
                gameView.SetCustomLighting(cmEvent.LightColor, cmEvent.LightIntensity, cmEvent.AmbientColor);
                GameCamera.Instance.Shake(cmEvent.CameraShake);
            }

            gameUIView.HideEventWarning();
        }

        public static void ProcessEventEndMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Same payload shape as the start message. Every event visual is reset and the
            // observer trigger is hidden and deactivated, whichever id is sent.
            string eventId = binaryReader.ReadString();
            int timeLeft = binaryReader.ReadInt32();

            gameUIView.EventTimerView.Hide();
            gameView.ResetLighting();
            GameCamera.Instance.StopShake();
            
            gameUIView.ObserverView.HideEventTriggerButton();
            gameController.DeactivateEventTrigger();
        }

        public static void ProcessEventWarningMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Unlike the start and end messages, the time here is read as a Single, not an Int32.
            // Nothing is shown for an unknown id.
            string eventId = binaryReader.ReadString();
            float timeLeft = binaryReader.ReadSingle();

            CMEvent cmEvent = ConfigManager.ConfigModel.GetEventById(eventId);
            if (cmEvent != null)
            {
                gameUIView.ShowEventWarning(cmEvent);
            }
        }

        public static void ProcessActivateEventMessage(
            BinaryReader binaryReader,
            GameController gameController,
            Senso.Model.Game game,
            GameView gameView,
            GameUIView gameUIView)
        {
            // Payload is just the event id. The reload time is updated only when the id is found
            // in config, but the trigger button is shown and enabled either way.
            string eventId = binaryReader.ReadString();

            CMEvent cmEvent = ConfigManager.ConfigModel.GetEventById(eventId);
            if (cmEvent != null)
            {
                gameUIView.ObserverView.EventTriggerReloadTime = cmEvent.ObserverEventReloadTime;
            }

            gameUIView.ObserverView.ShowEventTriggerButton();
            gameUIView.ObserverView.EnableEventTriggerButton();
        }

        #endregion
    }
}
