/*
 * Tracks quest progress for the current user. ProcessQuestInGameEvent picks a handler from the
 * event type, GetQuests narrows the user's quests to the types that event can advance, and the
 * handler advances each matching, unfinished quest and shows it in the quest panel. End-of-match
 * results go through ProcessGameResultEvent, which works on a quest list the caller supplies and
 * updates progress without showing the panel. A lazily created singleton keeps the quest list
 * taken from AppUser when it was first built. Two static helpers schedule and cancel one local
 * notification per quest, keyed in PlayerPrefs by a tag built from the quest id.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Game.View.UI;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;
using UnityEngine;

using Pellabex.Parzival.Platform;
using Firebase.Analytics;
using Pellabex.Parzival.Localisation;

using Pellabex.Parzival.Audio;

using Pellabex.Senso.Physics;

namespace Pellabex.Outpost.Game
{
    /// <summary>
    /// The constructor is private, so the only instance is the one returned by Instance.
    /// </summary>
    public class QuestManager
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the process.
        /// </summary>
        private static QuestManager instance = null;
        /// <summary>
        /// Guards the null check and creation in Instance, so concurrent first calls cannot each
        /// build a manager.
        /// </summary>
        private static readonly object instantiationLock = new object();

        /// <summary>
        /// Holds the list that AppUser.Instance.Quests returned when the singleton was built. It is
        /// not read again, so every filter in GetQuests runs over that list.
        /// </summary>
        private List<Quest> userQuests = null;

        private QuestManager()
        {
            userQuests = AppUser.Instance.Quests;
        }

        public static QuestManager Instance
        {
            get
            {
                // The lock is taken on every read, which makes creation happen at most once even
                // when the first calls run concurrently.
                lock(instantiationLock)
                {
                    if(instance == null)
                    {
                        instance = new QuestManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Schedules a device notification that fires when the quest's cooldown ends. Any
        /// notification already tracked for this quest is cancelled first, so this helper keeps at
        /// most one scheduled per quest.
        /// </summary>
        public static void ScheduleRewardLocalNotification(Quest quest)
        {
            // The tag, for example quest_notification_42 for QuestId 42, is both the platform tag
            // and the PlayerPrefs key for the returned id. It must match the tag built in
            // CancelRewardLocalNotification.
            string tag = string.Format("quest_notification_{0}", quest.QuestId);

            CancelRewardLocalNotification(quest);

            // The delay is the remaining cooldown truncated to whole seconds, so 90.7 s becomes
            // 90. The title, subtitle and ticker come from the localisation tables.
            int notificationId = PlatformUtils.ScheduleLocalNotification(
                tag,
                (int) quest.CooldownRemainingTime.TotalSeconds,
                LocalisationManager.GetLocale("quest_notification_title"), 
                LocalisationManager.GetLocale("quest_notification_subtitle"), 
                LocalisationManager.GetLocale("quest_notification_ticker"), 
                string.Empty, 
                "small_icon", 
                "large_icon", 
                -1, 
                false);

            // Persisting the id lets a later session cancel this exact notification. Save writes
            // it out at once instead of waiting for the application to quit.
            PlayerPrefs.SetInt(tag, notificationId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// When an id was saved, cancels by that id and deletes the key. Otherwise it falls back to
        /// cancelling by the tag string itself.
        /// </summary>
        public static void CancelRewardLocalNotification(Quest quest)
        {
            string tag = string.Format("quest_notification_{0}", quest.QuestId);

            if(PlayerPrefs.HasKey(tag))
            {
                int notificationId = PlayerPrefs.GetInt(tag);
                PlatformUtils.CancelLocalNotification(notificationId);
                PlayerPrefs.DeleteKey(tag);
                PlayerPrefs.Save();
            }
            else
            {
                PlatformUtils.CancelLocalNotificationById(tag);
            }
        }

        /// <summary>
        /// Entry point for events raised during a match. The current game mode is read from game
        /// for every handler, and the player's mercenary class id is read from gameController only
        /// for kills.
        /// </summary>
        public void ProcessQuestInGameEvent(QuestEventType questType, QuestEventData questEventData, GameController gameController, Pellabex.Senso.Model.Game game, GameUIView gameUIView)
        {
            List<Quest> quests = GetQuests(questType);

            // If no quest of a matching type exists, nothing else runs, so unrelated events cost
            // only the filter.
            if(quests.Count > 0)
            {
                switch(questType)
                {
                    case QuestEventType.Kill:
                        ProcessKillEvent(questEventData, quests, game.Mode, gameController.UserMercenary.CmClass.Id);
                        break;

                    case QuestEventType.ItemCollection:
                        ProcessItemCollectionEvent(questEventData, quests, game.Mode);
                        break;

                    case QuestEventType.CrateCollection:
                        ProcessCrateCollectionEvent(questEventData, quests, game.Mode);
                        break;

                    case QuestEventType.SpecialLaunched:
                        ProcessSpecialLaunched(questEventData, quests, game.Mode);
                        break;

                    // Both bet events share one handler. GetQuests has already narrowed the list
                    // to PLACE_DEATH or WIN_DEATH quests respectively, and that handler does not
                    // check game mode.
                    case QuestEventType.DeathBetPlaced:
                    case QuestEventType.DeathBetWin:
                        ProcessDeathBet(quests);
                        break;


                    default:
                        Debug.LogWarning(string.Format("[QuestManager.ProcessQuestEvent] unknown quest event type: {0}", questType));
                        break;
                }
            }
        }

        /// <summary>
        /// Counts a kill toward KILL and WEAPON_KILL quests whose GameMode equals the current mode
        /// or is -1, which matches any mode. The event's CmId is compared with a quest's
        /// RequiredWeaponIds, and classId with its RequiredClassIds.
        /// </summary>
        private void ProcessKillEvent(QuestEventData questEventData, List<Quest> quests, GameMode gameMode, string classId)
        {
            QuestInGameEventData killedEventData = questEventData as QuestInGameEventData;
            string cmId = killedEventData.CmId;
            
            foreach(Quest quest in quests)
            {
                if(quest.GameMode == (int)gameMode || quest.GameMode == -1)
                {
                    if(!quest.IsFinished)
                    {
                        bool eventConsumed = false;
                        switch(quest.Type)
                        {
                            case QuestType.KILL:
                                // An empty RequiredClassIds accepts any class; otherwise the
                                // player's class must be listed. For example, required ["A"] with
                                // classId "B" leaves the quest unchanged.
                                if(quest.RequiredClassIds.Length > 0)
                                {
                                    if(quest.RequiredClassIds.Contains(classId))
                                    {
                                        quest.UpdateProgress();
                                        eventConsumed = true;
                                    }
                                }
                                else
                                {
                                    quest.UpdateProgress();
                                    eventConsumed = true;
                                }
                                break;
                            
                            // This case has no empty-list shortcut, so an empty RequiredWeaponIds
                            // never matches.
                            case QuestType.WEAPON_KILL:
                                if(quest.RequiredWeaponIds.Contains(cmId))
                                {
                                    quest.UpdateProgress();
                                    eventConsumed = true;
                                }
                                break;

                            default:
                                break;
                        }

                        // The panel is shown only for quests that actually advanced, once per
                        // quest per event.
                        if(eventConsumed)
                        {
                            GameUIView.Instance.QuestPanelEventView.ShowQuestEvent(quest);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same mode and finished checks as kills. ITEM quests match the collected item's
        /// CmId directly. ITEM_TYPE quests look the item up in the config model and match its
        /// ItemType, so one quest accepts any item of that type.
        /// </summary>
        private void ProcessItemCollectionEvent(QuestEventData questEventData, List<Quest> quests, GameMode gameMode)
        {
            QuestInGameEventData collectableItemEventData = questEventData as QuestInGameEventData;
            string cmId = collectableItemEventData.CmId;
            
            foreach(Quest quest in quests)
            {
                if(quest.GameMode == (int)gameMode || quest.GameMode == -1)
                {
                    if(!quest.IsFinished)
                    {
                        bool eventConsumed = false;
                        switch(quest.Type)
                        {
                            case QuestType.ITEM:
                                if(quest.RequiredItemIds.Contains(cmId))
                                {
                                    quest.UpdateProgress();
                                    eventConsumed = true;
                                }
                                break;

                            case QuestType.ITEM_TYPE:
                                // The config lookup runs only for ITEM_TYPE quests, once for each
                                // such quest.
                                string itemType = ConfigManager.ConfigModel.GetItemById(cmId).ItemType;
                                if(quest.RequiredItemTypes.Contains(itemType))
                                {
                                    quest.UpdateProgress();
                                    eventConsumed = true;
                                }
                                break;

                            default:
                                break;

                        }

                        if(eventConsumed)
                        {
                            GameUIView.Instance.QuestPanelEventView.ShowQuestEvent(quest);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors item collection for crates. CRATE matches the crate's CmId, and CRATE_TYPE
        /// matches the integer Type that the config model holds for that id.
        /// </summary>
        private void ProcessCrateCollectionEvent(QuestEventData questEventData, List<Quest> quests, GameMode gameMode)
        {
            QuestInGameEventData collectableItemEventData = questEventData as QuestInGameEventData;
            string cmId = collectableItemEventData.CmId;
            
            foreach(Quest quest in quests)
            {
                if(quest.GameMode == (int)gameMode || quest.GameMode == -1)
                {
                    if(!quest.IsFinished)
                    {
                        bool eventConsumed = false;
                        switch(quest.Type)
                        {
                            case QuestType.CRATE:
                                if(quest.RequiredCrateIds.Contains(cmId))
                                {
                                    quest.UpdateProgress();
                                    eventConsumed = true;
                                }
                                break;

                            case QuestType.CRATE_TYPE:
                                int cmType = ConfigManager.ConfigModel.GetCrateById(cmId).Type;

                                if(quest.RequiredCrateTypes.Contains(cmType))
                                {
                                    quest.UpdateProgress();
                                    eventConsumed = true;
                                }
                                break;

                            default:
                                break;

                        }

                        if(eventConsumed)
                        {
                            GameUIView.Instance.QuestPanelEventView.ShowQuestEvent(quest);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any unfinished SPECIAL quest in a matching mode advances on every launch with no further
        /// condition; the event data is not read.
        /// </summary>
        private void ProcessSpecialLaunched(QuestEventData questEventData, List<Quest> quests, GameMode gameMode)
        {
            foreach(Quest quest in quests)
            {
                if(quest.GameMode == (int)gameMode || quest.GameMode == -1)
                {
                    if(!quest.IsFinished)
                    {
                        quest.UpdateProgress();
                        GameUIView.Instance.QuestPanelEventView.ShowQuestEvent(quest);
                    }
                }
            }
        }

        /// <summary>
        /// Advances every unfinished quest in the list whatever the game mode, logging each one as
        /// it goes.
        /// </summary>
        private void ProcessDeathBet(List<Quest> quests)
        {
            foreach(Quest quest in quests)
            {
                if(!quest.IsFinished)
                {
                    Debug.LogWarning(string.Format("[QuestManager.ProcessDeathBet] Process quest {0}", quest.Type));
                    quest.UpdateProgress();
                    GameUIView.Instance.QuestPanelEventView.ShowQuestEvent(quest);
                }
            }
        }

        /// <summary>
        /// Applies a finished match's result to the quests the caller passes; the event data must
        /// be a QuestGameResultEventData. PLAY advances on every game, TOP only when MercenaryRank
        /// is 0, and MEDAL by the number of medals gained. No panel event is shown here.
        /// </summary>
        public void ProcessGameResultEvent(QuestEventData questEventData, List<Quest> quests, GameMode gameMode, string classId)
        {
            UserGameResultResponseData gameResult = (questEventData as QuestGameResultEventData).UserGameResultResponseData;

            foreach(Quest quest in quests)
            {
                if(quest.GameMode == (int)gameMode || quest.GameMode == -1)
                {
                    if(!quest.IsFinished)
                    {
                        switch(quest.Type)
                        {
                            case QuestType.PLAY:
                                quest.UpdateProgress();
                                break;

                            case QuestType.WIN:
                                Debug.LogWarning("[QuestManager.ProcessGameResultEvent] Quest type WIN should be implement");
                                break;
                            
                            case QuestType.TOP:
                                // Only rank 0 counts; any other rank leaves the quest unchanged.
                                if(gameResult.MercenaryRank == 0)
                                {
                                    quest.UpdateProgress();
                                }
                                break;

                            // Medal progress grows by the increment rather than by a single step,
                            // so MedalIncrement 3 calls UpdateProgress(3). Zero and negative
                            // increments are skipped, which also keeps Convert.ToUInt32 from
                            // throwing on a negative value.
                            case QuestType.MEDAL:
                                if(gameResult.MedalIncrement > 0)
                                {
                                    if(quest.RequiredClassIds.Length > 0)
                                    {
                                        // The class checked here comes from the result data, not
                                        // from the classId parameter.
                                        if(quest.RequiredClassIds.Contains(gameResult.ClassId))
                                        {
                                            quest.UpdateProgress(System.Convert.ToUInt32(gameResult.MedalIncrement));
                                        }
                                    }
                                    else
                                    {
                                        quest.UpdateProgress(System.Convert.ToUInt32(gameResult.MedalIncrement));
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an event type to the quest types it can advance and copies the matches into a new
        /// list. An unknown type logs a warning and yields an empty list rather than null, so
        /// callers can test Count directly.
        /// </summary>
        private List<Quest> GetQuests(QuestEventType questEventType)
        {
            IEnumerable<Quest> retrievedQuests = null;

            switch(questEventType)
            {
                case QuestEventType.Kill:
                    retrievedQuests = userQuests.Where(
                        quest => quest.Type == QuestType.KILL || quest.Type == QuestType.WEAPON_KILL);
                    break;

                case QuestEventType.ItemCollection:
                    retrievedQuests = userQuests.Where(
                        quest => quest.Type == QuestType.ITEM || quest.Type == QuestType.ITEM_TYPE);
                    break;

                case QuestEventType.CrateCollection:
                    retrievedQuests = userQuests.Where(
                        quest => quest.Type == QuestType.CRATE || quest.Type == QuestType.CRATE_TYPE);
                    break;

                case QuestEventType.SpecialLaunched:
                    retrievedQuests = userQuests.Where(
                        quest => quest.Type == QuestType.SPECIAL);
                    break;

                case QuestEventType.DeathBetPlaced:
                    retrievedQuests = userQuests.Where(
                        quest => quest.Type == QuestType.PLACE_DEATH);
                    break;

                case QuestEventType.DeathBetWin:
                    retrievedQuests = userQuests.Where(
                        quest => quest.Type == QuestType.WIN_DEATH);
                    break;

                default:
                    Debug.LogWarning(string.Format("[QuestManager.GetQuests] unknown quest event type: {0}", questEventType));
                    break;
            }

            if(retrievedQuests == null)
            {
                return new List<Quest>();
            }

            // ToList materialises the lazy Where, so the caller iterates a fixed snapshot rather
            // than re-running the filter.
            return retrievedQuests.ToList();
        }


    }
}
