/*
 * Turns incoming observer-mode messages into UI and view updates: chat lines, team and death bets,
 * observer counts and the event vote between two mercenaries. Each handler reads its fields from
 * the BinaryReader in a fixed order that has to match the sender's byte layout. It then pushes the
 * result into the chat, bet, vote or mercenary views. The chat and bet handlers also dispatch one
 * of the public event names through EventManager, but only when the message's user name equals the
 * current app user's name. Listeners therefore hear about the local user's own actions and not
 * other observers'. The vote handlers work as a set: start shows the vote, count updates it, and
 * end hides it and may retarget the camera.
 */
using System.IO;
using UnityEngine;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;

namespace Pellabex.Outpost.Game.Message
{
    public class ObserverMessageProcessor
    {
        #region Public Static Constant Fields

        /// <summary>
        /// Event names dispatched with a null sender when the local user's own chat line, team bet,
        /// death bet or bet result comes back; the result event also carries the success flag as
        /// its argument.
        /// </summary>
        public const string EventChatMessage = "ObserverMessageProcessor.ChatMessage";
        public const string EventTeamBet = "ObserverMessageProcessor.TeamBet";
        public const string EventDeathBet = "ObserverMessageProcessor.DeathBet";
        public const string EventDeathBetResult = "ObserverMessageProcessor.DeathBetResult";

        #endregion // Public Static Constant Fields

        
        #region Private Static Constant Fields

        /// <summary>
        /// Locale keys that are formatted with the bettor's name and then the mercenary's name to
        /// build the chat line announcing a death bet result.
        /// </summary>
        private const string DeathBetSuccessLocaleId = "death_bet_success";
        private const string DeathBetFailureLocaleId = "death_bet_failure";

        #endregion // Private Static Constant Fields

        
        #region Constructors

        public ObserverMessageProcessor()
        {
        }

        #endregion // Constructors


        #region Public Static Methods

        /// <summary>
        /// Reads the sender name and then the text. Every line is added to the chat in white, and
        /// only the local user's own line also raises EventChatMessage.
        /// </summary>
        public static void ProcessChatMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var userName = binaryReader.ReadString();
            var message = binaryReader.ReadString();
            gameUIView.ObserverView.ChatView.AddMessage(userName, message, Color.white);
            if (userName == Model.AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, ObserverMessageProcessor.EventChatMessage);
            }
        }


        /// <summary>
        /// Field order is team index (4-byte unsigned), user name, mercenary config byte, then bet
        /// count byte; the bet panel receives all four exactly as read.
        /// </summary>
        public static void ProcessTeamBetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var teamIndex = binaryReader.ReadUInt32();
            var userName = binaryReader.ReadString();
            var mercenaryCmId = binaryReader.ReadByte();
            var numBets = binaryReader.ReadByte();
            gameUIView.ObserverView.BetPanelView.ProcessTeamBet(teamIndex, userName, mercenaryCmId, numBets);
            if (userName == Model.AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, ObserverMessageProcessor.EventTeamBet);
            }
        }


        /// <summary>
        /// This message carries no payload, so nothing is read from the reader; it only reveals the
        /// death bet button.
        /// </summary>
        public static void ProcessActivateDeathBetMessge(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            gameUIView.ObserverView.ShowDeathBetButton();
        }


        /// <summary>
        /// A missing mercenary view only logs a warning. The local-user event is still dispatched,
        /// because that check depends on the name alone.
        /// </summary>
        public static void ProcessDeathBetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var userName = binaryReader.ReadString();
            var mercenaryId = binaryReader.ReadInt32();
            var teamIndex = binaryReader.ReadByte();

            var mercenaryView = gameView.GetMercenaryView(mercenaryId);
            if (mercenaryView != null)
            {
                mercenaryView.ShowDeathBetMarker(userName, teamIndex);
            }
            else
            {
                Debug.LogWarning(string.Format("[ObserverMessageProcessor.ProcessDeathBetMessage] missing mercenary with id {0}", mercenaryId));
            }
            if (userName == Model.AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, ObserverMessageProcessor.EventDeathBet);
            }
        }


        /// <summary>
        /// Hides the marker placed by the death bet message and announces the outcome in chat. When
        /// success is true the line uses the success locale key in green; when false it uses the
        /// failure key in magenta. Without a view the chat line is skipped as well, since the
        /// mercenary name is taken from the view.
        /// </summary>
        public static void ProcessDeathBetResultMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var userName = binaryReader.ReadString();
            var mercenaryId = binaryReader.ReadInt32();
            var success = binaryReader.ReadBoolean();

            var mercenaryView = gameView.GetMercenaryView(mercenaryId);
            if (mercenaryView != null)
            {
                mercenaryView.HideDeathBetMarker();
                gameUIView.ObserverView.ChatView.AddMessage(
                        userName,
                        LocalisationManager.GetFormattedLocale(success ? DeathBetSuccessLocaleId : DeathBetFailureLocaleId, userName, mercenaryView.Mercenary.Name),
                        success ? Color.green : Color.magenta
                    );
            }
            else
            {
                Debug.LogWarning(string.Format("[ObserverMessageProcessor.ProcessDeahBetResultMessage] missing mercenary with id {0}", mercenaryId));
            }
            if (userName == Model.AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, ObserverMessageProcessor.EventDeathBetResult, success);
            }
        }


        /// <summary>
        /// The count is read before the check, so the reader is consumed even when the user has no
        /// mercenary. The count is shown only on the status view of the user's own mercenary.
        /// </summary>
        public static void ProcessObserverCountMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var numObservers = binaryReader.ReadInt32();
            if (gameController.HasUserMercenary)
            {
                var mercenaryView = gameView.GetMercenaryView(gameController.UserMercenaryId);
                if (mercenaryView != null)
                {
                    mercenaryView.MercenaryStatusView.UpdateObserverCount(numObservers);
                }
            }
        }


        /// <summary>
        /// Both mercenary ids are read first. The vote is shown only when both resolve in the game
        /// model; otherwise the message is dropped without a warning.
        /// </summary>
        public static void ProcessEventVoteStartMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var mercenaryIdA = binaryReader.ReadInt32();
            var mercenaryIdB = binaryReader.ReadInt32();

            var mercenaryA = game.GetMercenary(mercenaryIdA);
            var mercenaryB = game.GetMercenary(mercenaryIdB);
            if (mercenaryA != null && mercenaryB != null)
            {
                gameUIView.ShowEventVote(mercenaryA, mercenaryB);
            }
        }


        /// <summary>
        /// The vote panel is hidden on every end message. A negative id means there is no winner.
        /// Otherwise the winner's entity state follows in the same reader and is applied as an
        /// update, and then the camera is pointed at the winner's view if one exists.
        /// </summary>
        public static void ProcessEventVoteEndMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var winningMercenaryId = binaryReader.ReadInt32();

            gameUIView.HideEventVote();
            if (winningMercenaryId >= 0)
            {
                var winningMercenary = game.GetMercenary(winningMercenaryId);
                if (winningMercenary != null)
                {
                    gameController.ProcessEntityInfo(binaryReader, winningMercenary, true);

                    var winningMercenaryView = gameView.GetMercenaryView(winningMercenaryId);
                    if (winningMercenaryView != null)
                    {
                        Camera.GameCamera.Instance.SetTarget(winningMercenaryView.transform);
                    }
                }
            }
        }


        /// <summary>
        /// Passes both integers unchanged to the vote UI; no model lookup is done here.
        /// </summary>
        public static void ProcessEventVoteCountMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var votingMercenaryId = binaryReader.ReadInt32();
            var userVoteIndex = binaryReader.ReadInt32();

            gameUIView.UpdateEventVoteCount(votingMercenaryId, userVoteIndex);
        }

        #endregion // Public Static Methods
    }
}
