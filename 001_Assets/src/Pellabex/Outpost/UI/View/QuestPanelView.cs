/*
 * Shows the player's quest list and season reward progress, kept in step with the server. Refresh
 * requests the quest list, and OnQuestComplete stores the result in the shared AppUser model and
 * rebuilds one QuestItemView per quest. Each item view's claim, cooldown-end, skip and help events
 * are wired back into handlers here, and most of them send a further request. Each of those
 * requests passes its item view as extra data, so the response handler knows which quest to
 * replace or update. Claimed rewards are queued on AppUser and opened one panel at a time through
 * each panel's Closed event.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Rooster;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace Pellabex.Outpost.UI.View
{
    public class QuestPanelView : BaseUIView
    {
        [SerializeField]
        private TMP_Text seasonText;

        [SerializeField]
        private TMP_Text targetRewardTitleText;

        [SerializeField]
        private Image targetRewardProgressImage;

        [SerializeField]
        private TMP_Text progressText;

        [SerializeField]
        private Button infoButton;

        [SerializeField]
        private GameObject questItemPrefabGameObject;

        [SerializeField]
        private Transform questItemContainer;

        [SerializeField]
        private GameObject overviewPanelPrefabGameObject;
        
        [SerializeField]
        private RectTransform pointsTarget;
        
        /// <summary>
        /// Holds the crate overview most recently opened by InfoButtonClick.
        /// </summary>
        private CrateOverviewView overviewView;

        public TMP_Text ProgressText
        {
            get { return progressText; }
        }

        public RectTransform PointsTarget
        {
            get { return pointsTarget; }
        }

        public Image RewardProgressImage
        {
            get { return targetRewardProgressImage; }
        }

        public Transform QuestItemContainer
        {
            get
            {
                return questItemContainer;
            }
        }

        /// <summary>
        /// Points needed for the season reward, taken from each quest list response;
        /// SetQuestRewardStatus divides by it, so it has to be set before that call.
        /// </summary>
        public uint TargetRewardPoints { get; private set; }

        /// <summary>
        /// Views kept in quest order; ReplaceQuest swaps by index so a replaced quest keeps its
        /// position, and Clean destroys them all.
        /// </summary>
        private readonly List<QuestItemView> questItemViews = new List<QuestItemView>();

        private AppUser appUser;

        /// <summary>
        /// Quest points AppUser held before the latest list response; they are compared with the
        /// server value to decide whether a points event is dispatched.
        /// </summary>
        private uint lastQuestRewardPoints;
        
        /// <summary>
        /// Latest quest point total from the server, updated by list and claim responses and passed
        /// to the crate overview.
        /// </summary>
        private uint questRewardPoints;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            // AppUser.Instance is fetched only once, so a repeated Init keeps the same model
            // reference.
            if (appUser == null)
            {
                appUser = AppUser.Instance;
            }
            
            LocalisationManager.ApplyLocaleId(seasonText, "season_reward_title");
            LocalisationManager.ApplyLocaleId(targetRewardTitleText, "season_reward_title");
            // Fetches the quest list once the base Init has run.
            Refresh();
        }

        /// <summary>
        /// Refresh sends only while Initialised is true, so the list is fetched again each time the
        /// GameObject is activated after Init.
        /// </summary>
        private void OnEnable()
        {
            Refresh();
        }

        private void Clean()
        {
            // Each view is detached from this view's children before it is destroyed; the list is
            // then emptied so SetQuests can build a fresh set.
            foreach (var questItemView in questItemViews)
            {
                RemoveChildrenUIView(questItemView);
                questItemView.SafeDestroy();
            }

            questItemViews.Clear();
        }

        private void SetQuests()
        {
            // With a null or empty quest list no views are built and the rooster count is left as
            // it was.
            if (appUser.Quests != null && appUser.Quests.Count > 0)
            {
                // Counts finished quests whose reward is still unclaimed.
                int roosterCount = 0;
                
                foreach (var quest in appUser.Quests)
                {
                    QuestItemView view = CreateQuestItemView(quest);
                    questItemViews.Add(view);

                    AddChildrenUIView(view);

                    if (view.Quest.IsFinished)
                    {
                        //complete rewards are not claimed
                        if (!view.Quest.IsClaimed)
                        {
                            roosterCount++;
                        }
                        else
                        {
                            // A finished and claimed quest has its old reward notification
                            // cancelled, and a new one is scheduled only when more than 300
                            // seconds of cooldown remain. For example, 10 minutes left schedules
                            // one, but 4 minutes left does not.
                            QuestManager.CancelRewardLocalNotification(view.Quest);
                            if (view.Quest.CooldownRemainingTime.TotalSeconds > 300d)
                            {
                                QuestManager.ScheduleRewardLocalNotification(view.Quest);
                            }
                        }
                    }
                }
                // The rooster is set to the unclaimed count, e.g. two finished unclaimed quests
                // give 2.
                RoosterManager.UpdateRooster("survivalResultScreenCloseButtonRooster", roosterCount);
            }
        }

        private QuestItemView CreateQuestItemView(Quest quest)
        {
            // Instantiates the prefab under the item container and subscribes this panel to all
            // four of the view's events before Init. Callers add the returned view to
            // questItemViews themselves.
            GameObject go =
                UnityObjectUtils.InstantiateGameObject(questItemPrefabGameObject, "QuestItemView", questItemContainer,
                    false);
            QuestItemView questItemView = go.GetComponent<QuestItemView>();
            questItemView.Claimed += QuestItemViewOnClaim;
            questItemView.HelpClicked += QuestItemViewOnHelpClicked;
            questItemView.CooldownEnded += QuestItemViewOnCooldownEnd;
            questItemView.SkipSelected += QuestItemViewOnSkip;
            questItemView.Init(questItemView.gameObject.name, this, quest);

            return questItemView;
        }

        private void QuestItemViewOnHelpClicked(QuestItemView questItemView)
        {
            // Hides the help bubble of every other item view and leaves the clicked one alone.
            foreach (var currentQuestItemView in questItemViews)
            {
                if (questItemView != currentQuestItemView)
                {
                    currentQuestItemView.HideHelpBubble();
                }
            }
        }

        private void ReplaceQuest(QuestItemView oldQuestView, QuestData newQuestdata)
        {
            Quest oldQuest = oldQuestView.Quest;
            Quest newQuest = Quest.FromQuestData(newQuestdata);
            // The model is updated first, even when the old view is not found in the list.
            appUser.ReplaceQuest(oldQuest, newQuest);

            int oldQuestViewIndex = questItemViews.IndexOf(oldQuestView);
            // The new view takes the old view's index to keep the order, and the old view is
            // detached from the children and then destroyed.
            if (oldQuestViewIndex != -1)
            {
                RemoveChildrenUIView(oldQuestView);

                QuestItemView newQuestView = CreateQuestItemView(newQuest);
                questItemViews[oldQuestViewIndex] = newQuestView;

                oldQuestView.SafeDestroy();
            }
        }

        public void SetQuestRewardStatus(uint questPoints)
        {
            // For example, 30 points against a target of 120 give a fill of 0.25 and the text
            // "30/120".
            targetRewardProgressImage.fillAmount = (float) questPoints/TargetRewardPoints;
            progressText.SetText(string.Format("{0}/{1}", questPoints, TargetRewardPoints));
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            gameObject.SetActive(true);
        }

        private void Refresh()
        {
            if (Initialised)
            {
                // Sends "quest" with no body; on failure OnRetriableRequestError calls Refresh
                // again, so the request repeats while the view stays initialised.
                OutpostWebServiceManager.RetriableRequest("quest", null,
                    OnQuestComplete, OnRetriableRequestError);
            }
        }

        private void OnQuestComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            // Data that is not a QuestUserResponse is ignored, and the current views stay in
            // place.
            var questResponse = data as QuestUserResponse;
            if (questResponse == null)
            {
                return;
            }

            // Old views are destroyed first; SetQuests below builds new ones from the replaced
            // list.
            Clean();

            appUser.SetQuests(questResponse.Quests);

            lastQuestRewardPoints = appUser.QuestPoints;
            questRewardPoints = questResponse.QuestRewardPoints;

            // For example, a stored 40 and a server 55 give true and dispatch the points event;
            // equal values give false, and the bar is set directly below.
            bool dispatchPointsEvent = lastQuestRewardPoints != questRewardPoints;

            appUser.SetQuestPoints(questRewardPoints, dispatchPointsEvent);

            // Assigned before SetQuestRewardStatus, which divides by it.
            TargetRewardPoints = questResponse.TargetRewardPoints;

            //if the quest points are different, don't update quest reward status yet
            if (!dispatchPointsEvent)
            {
                SetQuestRewardStatus(questRewardPoints);
            }
            
            SetQuests();

            // Enable also activates the GameObject; if it was inactive, Unity calls OnEnable,
            // which refreshes once more.
            Enable();

            // Tells listeners the panel now shows the fresh list.
            EventManager.Dispatch(null, "Quests.OpenPanel");
        }

        private void OnRetriableRequestError(HTTPRequest request, RequestError error, int statusCode,
            string message, object extraData)
        {
            Debug.LogWarning(string.Format(
                "[QuestPanelView.OnRetriableRequestError] Reliable request failed \nstatusCode: {0}\nerror: {1}\nmessage:{2}",
                statusCode, error, message));
            Refresh();
        }

        private void QuestItemViewOnClaim(QuestItemView source)
        {
            // The item view goes along as extra data so the response and error handlers know which
            // quest was claimed.
            var questRequest = new QuestRequest(source.Quest.QuestId);

            OutpostWebServiceManager.RetriableRequest("quest/claim", questRequest,
                OnClaimRequestComplete, OnClaimRetriableRequestError, extraData: source);
        }

        private void OnClaimRetriableRequestError(HTTPRequest request, RequestError error, int statusCode,
            string message, object extraData)
        {
            Debug.LogWarning(string.Format(
                "[QuestPanelView.OnClaimRetriableRequestError] Reliable request failed \nstatusCode: {0}\nerror: {1}\nmessage:{2}",
                statusCode, error, message));
            // Logs the failure and then resends the claim for the same view.
            var source = extraData as QuestItemView;
            QuestItemViewOnClaim(source);
        }

        private void QuestItemViewOnCooldownEnd(QuestItemView source)
        {
            // Unsubscribing first stops a further CooldownEnded from this view from sending
            // another renew; the error handler calls this method again to resend.
            source.CooldownEnded -= QuestItemViewOnCooldownEnd;
            var questRequest = new QuestRequest(source.Quest.QuestId);
            OutpostWebServiceManager.RetriableRequest("quest/renew", questRequest,
                OnRenewRequestComplete, OnRenewRetriableRequestError, extraData: source);
        }

        private void QuestItemViewOnSkip(QuestItemView source)
        {
            var questRequest = new QuestRequest(source.Quest.QuestId);
            // A positive SkipRemainingTime selects the force endpoint, and otherwise the plain
            // skip is sent; no error handler is passed for this request.
            OutpostWebServiceManager.RetriableRequest(source.Quest.SkipRemainingTime > TimeSpan.Zero ? "quest/skip/force" : "quest/skip",
                questRequest, OnSkipRequestComplete, extraData: source);
        }

        private void OnSkipRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            // A force skip answers with QuestForceSkipResponse, and otherwise the data is treated
            // as a QuestResponse; for a plain skip, null update data is passed on.
            var questForceSkipResponse = data as QuestForceSkipResponse;
            appUser.ProcessUserUpdateData(questForceSkipResponse?.UserUpdateData, true);
            ReplaceQuest(extraData as QuestItemView, questForceSkipResponse != null ? questForceSkipResponse.Quest : ((QuestResponse) data).Quest);
            // The event name tells listeners which skip path was taken, with the item view as
            // payload.
            EventManager.Dispatch(null, questForceSkipResponse != null ? "Quests.ForceSkip" : "Quests.Skip", extraData);
        }

        private void OnRenewRetriableRequestError(HTTPRequest request, RequestError error, int statusCode,
            string message, object extraData)
        {
            Debug.LogWarning(string.Format(
                "[QuestPanelView.OnRenewRetriableRequestError] Reliable request failed \nstatusCode: {0}\nerror: {1}\nmessage:{2}",
                statusCode, error, message));
            var source = extraData as QuestItemView;
            QuestItemViewOnCooldownEnd(source);
        }

        private void OnClaimRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            // Other data is ignored, and the view stays subscribed to Claimed.
            var questClaimResponse = data as QuestClaimResponse;
            if (questClaimResponse == null)
            {
                return;
            }

            var questView = extraData as QuestItemView;
            // Stops this view from triggering another claim; Clean below destroys it anyway.
            questView.Claimed -= QuestItemViewOnClaim;

            appUser.SetQuests(questClaimResponse.Quests);

            questRewardPoints = questClaimResponse.QuestRewardPoints;

            if (questClaimResponse.HasRewards)
            {
                // RewardIds[i] is paired with RewardsData[i], and the loop runs over RewardsData,
                // so RewardIds must be at least as long.
                if (questClaimResponse.RewardsData.Length > 0 && questClaimResponse.RewardIds.Length > 0)
                {
                    for (int i = 0; i < questClaimResponse.RewardsData.Length; i++)
                    {
                        appUser.AddPendingReward(questClaimResponse.RewardIds[i],
                            questClaimResponse.RewardsData[i]);
                    }
                }
                
                // Opens the first pending reward panel; OnClosePanel opens the next.
                CheckPendingRewards();
            }

            // The panel stays disabled while the list is rebuilt and user data is processed, and
            // is re-enabled just before Quests.Claim is dispatched.
            Disable();
            SetQuestRewardStatus(questRewardPoints);
            Clean();
            SetQuests();
            
            // After a claim the points event is always dispatched, unlike in OnQuestComplete.
            appUser.SetQuestPoints(questRewardPoints, true);

            appUser.ProcessUserUpdateData(questClaimResponse.UserUpdateData, true);

            //if the user completed a contract, we need to update mercs because a new one might have replaced it
            if (questClaimResponse.HasContractReward || questClaimResponse.HasRewards)
            {
                appUser.ProcessMercenaryUpdateData(questClaimResponse.Mercenaries);
            }
            
            // The count drops by one and is clamped at zero, e.g. 3 becomes 2 and 0 stays 0.
            var roosterCount = RoosterManager.GetRoosterCount("survivalResultScreenCloseButtonRooster") - 1;
            if (roosterCount < 0)
            {
                roosterCount = 0;
            }
            RoosterManager.UpdateRooster("survivalResultScreenCloseButtonRooster", roosterCount);
            
            Enable();
            
            EventManager.Dispatch(null, "Quests.Claim", extraData);
        }

        /// <summary>
        /// Opens any pending reward, then fetches the quest list again.
        /// </summary>
        public void OnLevelUpQuestPointsRewarded()
        {
            CheckPendingRewards();
            Refresh();
        }

        /// <summary>
        /// A pending reward pairs a reward id (Key) with its content (Value), and the id is looked
        /// up in config. Each call opens at most one panel, and OnClosePanel calls this again, so
        /// rewards follow one another while HasPendingRewards reports true.
        /// </summary>
        private void CheckPendingRewards()
        {
            if (appUser.HasPendingRewards())
            {
                var reward = appUser.GetPendingReward();
                HandleQuestRewardOpening(reward.Value, ConfigManager.ConfigModel.GetRewardById(reward.Key));
            }
        }

        private void OnClosePanel(BaseUIView source)
        {
            // Detaches from whichever panel type closed before checking for the next reward.
            if (source is MercenaryRevealPanelView)
            {
                (source as MercenaryRevealPanelView).Closed -= OnClosePanel;
            }

            if (source is RewardOpenPanelView)
            {
                (source as RewardOpenPanelView).Closed -= OnClosePanel;
            }

            CheckPendingRewards();
        }

        private void HandleQuestRewardOpening(RewardContentData rewardContentData, CMReward cmReward)
        {
            // Reads the first mercenary, so Mercenaries must hold at least one entry.
            var rewardMercenaryData = rewardContentData.Mercenaries[0];
            var showNewMercenary = rewardMercenaryData != null && rewardMercenaryData.IsNew;

            // The reveal panel is used only when the config hides the reward display and the
            // mercenary is new; every other case uses the reward open panel.
            if (!cmReward.ShowReward && showNewMercenary)
            {
                var mercenaryRewardView = UIManager.ShowMercenaryRevealPanel(rewardMercenaryData);
                mercenaryRewardView.Closed += OnClosePanel;
            }
            else
            {
                var rewardOpenPanelView = UIManager.ShowRewardOpenPanel(rewardContentData, cmReward);
                rewardOpenPanelView.Closed += OnClosePanel;
            }
        }

        private void OnRenewRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            // Other data is ignored; the view has already unsubscribed from CooldownEnded, so it
            // does not ask for renewal again.
            var questResponse = data as QuestResponse;
            if (questResponse == null)
            {
                return;
            }

            var newQuest = questResponse.Quest;
            var currentQuestView = extraData as QuestItemView;

            // The old quest's notification is cancelled before that quest is replaced.
            QuestManager.CancelRewardLocalNotification(currentQuestView.Quest);
            
            ReplaceQuest(currentQuestView, newQuest);

            EventManager.Dispatch(null, "Quests.Renew", extraData);
        }

        /// <summary>
        /// Adds the amount, which may be negative, without the zero clamp used after a claim.
        /// </summary>
        public static void UpdateRooster(int amount)
        {
            var roosterCount = RoosterManager.GetRoosterCount("survivalResultScreenCloseButtonRooster") + amount;
            RoosterManager.UpdateRooster("survivalResultScreenCloseButtonRooster", roosterCount);
        }

        [UsedImplicitly]
        public void InfoButtonClick()
        {
            // Clicks are ignored while the panel is not Active.
            if (!Active)
            {
                return;
            }

            var reward = ConfigManager.ConfigModel.GetRewardById("reward_quest");

            if (reward != null)
            {
                // The overview goes on the foreground canvas with no parent view and shows the
                // current points against the target; the info button stays off until
                // OnOverViewCloseClick.
                overviewView = UnityObjectUtils.InstantiateGameObjectWithComponent<CrateOverviewView>(
                overviewPanelPrefabGameObject, "CrateOverviewView", UIManager.GetCanvas(UILayer.Foreground), false);
                overviewView.Init(overviewView.gameObject.name, null);
                overviewView.SetReward(reward, questRewardPoints, TargetRewardPoints);
                overviewView.CloseClick += OnOverViewCloseClick;

                //disable info button
                infoButton.interactable = false;
            }
            else
            {
                Debug.LogWarning("reward_quest does not exist");
            }
        }

        public void OnOverViewCloseClick()
        {
            // If the panel is not Active when the overview closes, the info button stays
            // non-interactable.
            if (!Active)
            {
                return;
            }

            //enable info button
            infoButton.interactable = true;
        }
    }
}
