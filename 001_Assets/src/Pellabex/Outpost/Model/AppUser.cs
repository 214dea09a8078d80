/*
 * Holds the signed-in player's client-side state: server identity and credentials, currencies,
 * tutorial flag, quests, owned rewards and a queue of rewards waiting to be handed out. One of two
 * static factories builds it from a create or auth response. The private constructor makes the new
 * object the static Instance and raises Instanced; the factory then loads mercenaries, restores
 * the selected mercenary from PlayerPrefs, adds rewards and raises Initialized. After that, server
 * replies are applied through ProcessUserUpdateData and ProcessMercenaryUpdateData, and local
 * changes go through the mutator methods, which raise OnPropertyChanged with the property name
 * unless triggerEvent is false.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Event;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pellabex.Outpost.Model
{
	/// <summary>
	/// There is one current user at a time: each construction replaces Instance, so earlier AppUser
	/// references stay valid but are no longer current.
	/// </summary>
	public class AppUser : User
	{

		/// <summary>
		/// Handlers receive the replaced user, which is null the first time, together with the new
		/// one. The event is raised from the constructor, before mercenaries and rewards are
		/// loaded.
		/// </summary>
		public delegate void InstancedEventHandler(AppUser previousAppUser, AppUser appUser);
		public static event InstancedEventHandler Instanced;
		public const string EventInstanced = "AppUser.Instanced";

		/// <summary>
		/// Raised only by the two factory methods, after mercenaries, the selected mercenary and
		/// rewards are in place. Subscribe here rather than to Instanced when handlers need a fully
		/// loaded user.
		/// </summary>
		public delegate void InitializedEventHandler(AppUser appUser);
		public static event InitializedEventHandler Initialized;
		public static AppUser Instance { get; private set; }

		public string Uid { get; }
		public string Token { get; }
		public string PublicId { get; }
		public string PlatformUserId { get; }
		public string PlatformUserName { get; }

		/// <summary>
		/// Setters are private, so balances change only through the methods below or
		/// ProcessUserUpdateData.
		/// </summary>
		public uint SoftCurrency { get; private set; }
		public uint HardCurrency { get; private set; }
		public bool TutorialComplete { get; private set; }

		public List<Quest> Quests { get; private set; }
		/// <summary>
		/// FIFO queue of (reward id, reward content) pairs, filled by AddPendingReward and drained
		/// by GetPendingReward.
		/// </summary>
		public Queue<KeyValuePair<string, RewardContentData>> PendingRewards { get; private set; }
		/// <summary>
		/// Filled from the responses' QuestRewardPoints field and later changed only through
		/// SetQuestPoints.
		/// </summary>
		public uint QuestPoints { get; private set; }
		public uint VictoryRewardPoints { get; private set; }
		/// <summary>
		/// Stored in UTC, or DateTime.MinValue when the server sent no date (see
		/// ParseVictoryRewardDate).
		/// </summary>
		public DateTime VictoryRewardDate { get; private set; }
		/// <summary>
		/// Keyed by Reward.Id, so each id appears at most once.
		/// </summary>
		public Dictionary<uint, Reward> RewardMap { get; }

		/// <summary>
		/// Builds a new list on every read, holding the rewards of type "default" ordered by
		/// UnlockEndDate with the earliest first. Changing the returned list does not change
		/// RewardMap.
		/// </summary>
		public List<Reward> DefaultRewards
		{
			get
			{
				List<Reward> defaultRewards = new List<Reward>();
				
				foreach(Reward reward in RewardMap.Values)
				{
					if (reward.Type == "default")
					{
						defaultRewards.Add(reward);
					}
				}

				defaultRewards.Sort((r0,r1) => DateTime.Compare(r0.UnlockEndDate, r1.UnlockEndDate));

				return defaultRewards;
			}
		}

		/// <summary>
		/// Returns the first reward of type "victory" found while enumerating the dictionary, or
		/// null if there is none. If several match, the one returned depends on dictionary
		/// enumeration order.
		/// </summary>
		public Reward VictoryReward
		{
			get
			{
				foreach (Reward reward in RewardMap.Values)
				{
					if (reward.Type == "victory")
					{
						return reward;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Uses the same lookup as VictoryReward, but for rewards of type "free".
		/// </summary>
		public Reward FreeReward
		{
			get
			{
				foreach (Reward reward in RewardMap.Values)
				{
					if (reward.Type == "free")
					{
						return reward;
					}
				}

				return null;
			}
		}

		private AppUser(uint id, string name, uint xp, uint level, uint elo, uint arenaIndex, string uid, string token, string publicId, uint softCurrency, uint hardCurrency, bool tutorialComplete, uint questPoints, uint victoryRewardPoints, string victoryRewardDate, uint medals, string platformUserId, string platformUserName) : base(id, name, xp, level, elo, arenaIndex, medals, 0)
		{
			// The previous Instance is captured before it is overwritten so that Instanced can
			// pass both users.
			AppUser previousAppUser = Instance;
			Instance = this;

			Uid = uid;
			Token = token;
			PublicId = publicId;
			SoftCurrency = softCurrency;
			HardCurrency = hardCurrency;
			TutorialComplete = tutorialComplete;
			Quests = new List<Quest>();
			QuestPoints = questPoints;
			VictoryRewardPoints = victoryRewardPoints;
			VictoryRewardDate = ParseVictoryRewardDate(victoryRewardDate);
			PlatformUserId = platformUserId;
			PlatformUserName = platformUserName;

			// All collections are created before the events below, so handlers can use them
			// safely, although they are still empty at that point.
			RewardMap = new Dictionary<uint, Reward>();
			PendingRewards = new Queue<KeyValuePair<string, RewardContentData>>();

			if (Instanced != null)
			{
				Instanced(previousAppUser, Instance);
			}

			EventManager.Dispatch(this, EventInstanced);
		}

		/// <summary>
		/// A null argument is a no-op. Each field is copied only when its Update flag is set, and
		/// each copied field raises its own property change, in the order of the blocks below. With
		/// triggerEvent false the values are applied silently. Quests and QuestPoints are not
		/// touched here.
		/// </summary>
		public void ProcessUserUpdateData(UserUpdateData userUpdateData, bool triggerEvent = true)
		{
			if(userUpdateData == null)
			{
				return;
			}

			if (userUpdateData.UpdateXp)
			{
				Xp = userUpdateData.Xp;

				if (triggerEvent)
				{
					OnPropertyChanged("Xp");
				}
			}

			if (userUpdateData.UpdateLevel)
			{
				Level = userUpdateData.Level;

				if (triggerEvent)
				{
					OnPropertyChanged("Level");
				}
			}

			if (userUpdateData.UpdateElo)
			{
				Elo = userUpdateData.Elo;

				if (triggerEvent)
				{
					OnPropertyChanged("Elo");
				}
			}

			if (userUpdateData.UpdateArenaIndex)
			{
				ArenaIndex = userUpdateData.ArenaIndex;

				if (triggerEvent)
				{
					OnPropertyChanged("ArenaIndex");
				}
			}
			
			if (userUpdateData.UpdateSoftCurrency)
			{
				SoftCurrency = userUpdateData.SoftCurrency;

				if (triggerEvent)
				{
					OnPropertyChanged("SoftCurrency");
				}
			}

			if (userUpdateData.UpdateHardCurrency)
			{
				HardCurrency = userUpdateData.HardCurrency;

				if (triggerEvent)
				{
					OnPropertyChanged("HardCurrency");
				}
			}

			if (userUpdateData.UpdateVictoryRewardPoints)
			{
				VictoryRewardPoints = userUpdateData.VictoryRewardPoints;

				if (triggerEvent)
				{
					OnPropertyChanged("VictoryRewardPoints");
				}
			}

			if (userUpdateData.UpdateVictoryRewardDate)
			{
				VictoryRewardDate = ParseVictoryRewardDate(userUpdateData.VictoryRewardDate);

				if (triggerEvent)
				{
					OnPropertyChanged("VictoryRewardDate");
				}
			}

			if (userUpdateData.UpdateMedals)
			{
				Medals = userUpdateData.Medals;

				if (triggerEvent)
				{
					OnPropertyChanged("Medals");
				}
			}

			if (userUpdateData.UpdateTutorialComplete)
			{
				TutorialComplete = userUpdateData.TutorialComplete;

				if (triggerEvent)
				{
					OnPropertyChanged("TutorialComplete");
				}
			}
		}

		/// <summary>
		/// Upserts by ClassId: a known class is updated in place, and an unknown class becomes a
		/// new UserMercenary that is added to the user.
		/// </summary>
		public void ProcessMercenaryUpdateData(MercenaryData[] mercenaryUpdateData)
		{
			foreach(MercenaryData mercenaryData in mercenaryUpdateData)
			{
				UserMercenary userMercenary = GetMercenaryByClassId(mercenaryData.ClassId);

				if (userMercenary != null)
				{
					userMercenary.UpdateFromMercenaryData(mercenaryData);
				}
				else
				{
					UserMercenary newUserMercenary = UserMercenary.FromMercenaryData(mercenaryData);
					AddMercenary(newUserMercenary);
				}
			}
		}

		public void SetName(string name, bool triggerEvent = true)
		{
			Name = name;

			if (triggerEvent)
			{
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Because the parameter is a uint, the check rejects only zero: a zero increment logs a
		/// warning and raises no event.
		/// </summary>
		public void IncreaseSoftCurrency(uint increment, bool triggerEvent = true)
		{
			if(increment <= 0)
			{
				Debug.LogWarning("[AppUser.IncreaseSoftCurrency] increment must be bigger than 0");
				return;
			}

			SoftCurrency += increment;

			if(triggerEvent)
			{
				OnPropertyChanged("SoftCurrency");
			}
		}

		public void DecreaseSoftCurrency(uint decrement, bool triggerEvent = true)
		{
			if (decrement <= 0)
			{
				Debug.LogWarning("[AppUser.DecreaseSoftCurrency] decrement must be bigger than 0");
				return;
			}

			// Refusing a decrement larger than the balance keeps the unsigned value from going
			// below zero. For example, with a balance of 50, decrementing by 80 logs a warning and
			// leaves 50, while decrementing by 50 leaves 0.
			if(decrement > SoftCurrency)
			{
				Debug.LogWarning("[AppUser.DecreaseSoftCurrency] decrement must be smaller or equal soft currency");
				return;
			}

			SoftCurrency -= decrement;

			if (triggerEvent)
			{
				OnPropertyChanged("SoftCurrency");
			}
		}

		/// <summary>
		/// Follows the same rules as IncreaseSoftCurrency, applied to HardCurrency.
		/// </summary>
		public void IncreaseHardCurrency(uint increment, bool triggerEvent = true)
		{
			if (increment <= 0)
			{
				Debug.LogWarning("[AppUser.IncreaseHardCurrency] increment must be bigger than 0");
				return;
			}

			HardCurrency += increment;

			if (triggerEvent)
			{
				OnPropertyChanged("HardCurrency");
			}
		}

		/// <summary>
		/// Follows the same rules as DecreaseSoftCurrency, applied to HardCurrency.
		/// </summary>
		public void DecreaseHardCurrency(uint decrement, bool triggerEvent = true)
		{
			if (decrement <= 0)
			{
				Debug.LogWarning("[AppUser.DecreaseHardCurrency] decrement must be bigger than 0");
				return;
			}

			if (decrement > HardCurrency)
			{
				Debug.LogWarning("[AppUser.DecreaseHardCurrency] decrement must be smaller or equal hard currency");
				return;
			}

			HardCurrency -= decrement;

			if (triggerEvent)
			{
				OnPropertyChanged("HardCurrency");
			}
		}

		/// <summary>
		/// This is a one-way switch. A second call only logs a warning and raises no event.
		/// </summary>
		public void CompleteTutorial(bool triggerEvent = true)
		{
			if(TutorialComplete)
			{
				Debug.LogWarning("[AppUser.CompleteTutorial] tutorial was already complete");
				return;
			}

			TutorialComplete = true;

			if(triggerEvent)
			{
				OnPropertyChanged("TutorialComplete");
			}
		}

		/// <summary>
		/// Returns the number of rewards after the call. If the id is already present, the existing
		/// entry is kept and the count does not change, but the log line and the RewardMap change
		/// are still issued.
		/// </summary>
		public int AddReward(Reward reward, bool triggerEvent = true)
		{
			if(!RewardMap.ContainsKey(reward.Id))
			{
				RewardMap.Add(reward.Id, reward);
			}

			Debug.Log(string.Format("[AppuUser.AddReward] added reward {0}", reward));

			if(triggerEvent)
			{
				OnPropertyChanged("RewardMap");
			}

			return RewardMap.Count;
		}

		/// <summary>
		/// Returns the remaining count. Even when the id is missing, the RewardMap change is raised
		/// and the reward's local notification is cancelled.
		/// </summary>
		public int RemoveReward(Reward reward, bool triggerEvent = true)
		{
			if(RewardMap.ContainsKey(reward.Id))
			{
				RewardMap.Remove(reward.Id);
			}
			else
			{
				Debug.LogWarning(string.Format("[AppUser.RemoveReward] missing reward {0}", reward));
			}

			if (triggerEvent)
			{
				OnPropertyChanged("RewardMap");
			}

			RewardManager.CancelRewardLocalNotification(reward);
			return RewardMap.Count;
		}

		/// <summary>
		/// Replaces all quests, ordered by ascending CreationDate; OrderBy is stable, so quests
		/// with equal dates keep their input order. Because Quests is cleared first, a CreationDate
		/// that DateTime.Parse cannot read throws and leaves the list empty.
		/// </summary>
		public void SetQuests(QuestData[] questsData)
		{
			Quests.Clear();

			questsData = questsData.ToList().OrderBy(item => DateTime.Parse(item.CreationDate)).ToArray();

			foreach (QuestData questData in questsData)
			{
				Quests.Add(Quest.FromQuestData(questData));
			}
		}

		public void AddPendingReward(string rewardId, RewardContentData rewardData)
		{
			PendingRewards.Enqueue(new KeyValuePair<string, RewardContentData>(rewardId, rewardData));
		}

		public bool HasPendingRewards()
		{
			return PendingRewards.Count > 0;
		}

		/// <summary>
		/// When the queue is empty, returns a default pair whose Key is null. Callers can check
		/// HasPendingRewards first.
		/// </summary>
		public KeyValuePair<string, RewardContentData> GetPendingReward()
		{
			KeyValuePair<string, RewardContentData> reward = new KeyValuePair<string, RewardContentData>();

			if (HasPendingRewards())
			{
				reward = PendingRewards.Dequeue();
			}

			return reward;
		}

		public void ClearPendingRewards()
		{
			if(PendingRewards != null && PendingRewards.Count > 0)
			{
				PendingRewards.Clear();
			}
		}

		/// <summary>
		/// Replaces the quest in place so that the order set by SetQuests is kept. The old quest is
		/// matched through IndexOf, which uses Quest's Equals.
		/// </summary>
		public void ReplaceQuest(Quest oldQuest, Quest newQuest)
		{
			int oldQuestIndex = Quests.IndexOf(oldQuest);

			if (oldQuestIndex != -1)
			{
				Quests[oldQuestIndex] = newQuest;
			}
			else
			{
				Debug.LogWarning(string.Format("[AppUser.ReplaceQuest] quest {0} does not exist", oldQuest.QuestId));
			}
		}

		public void SetQuestPoints(uint questPoints, bool triggerEvent = true)
		{
			QuestPoints = questPoints;

			if (triggerEvent)
			{
				OnPropertyChanged("QuestPoints");
			}
		}
		
		/// <summary>
		/// The steps run in a fixed order: construct (Instanced fires), add mercenaries, select a
		/// mercenary, add rewards (each raising a RewardMap change), then raise Initialized.
		/// </summary>
		public static AppUser FromUserCreateResponse(UserCreateResponse userCreateResponse)
		{
			AppUser appUser = new AppUser(
				userCreateResponse.Id,
				userCreateResponse.Name,
				userCreateResponse.Xp, 
				userCreateResponse.Level, 
				userCreateResponse.Elo, 
				userCreateResponse.ArenaIndex, 
				userCreateResponse.Uid, 
				userCreateResponse.Token, 
				userCreateResponse.PublicId, 
				userCreateResponse.SoftCurrency, 
				userCreateResponse.HardCurrency, 
				userCreateResponse.TutorialComplete, 
				userCreateResponse.QuestRewardPoints, 
				userCreateResponse.VictoryRewardPoints,
				userCreateResponse.VictoryRewardDate,
				userCreateResponse.Medals,
				userCreateResponse.PlatformUserId,
				userCreateResponse.PlatformUserName);

			foreach (MercenaryData mercenaryData in userCreateResponse.Mercenaries)
			{
				appUser.AddMercenary(UserMercenary.FromMercenaryData(mercenaryData));
			}

			// The last selected class id survives restarts in PlayerPrefs. It is used only if this
			// user still owns that class.
			string selectedMercenaryClassId = PlayerPrefs.GetString("selected_user_mercenary_class_id", string.Empty);
			if(!string.IsNullOrEmpty(selectedMercenaryClassId) && appUser.MercenaryClassMap.ContainsKey(selectedMercenaryClassId))
			{
				appUser.SelectMercenary(appUser.MercenaryClassMap[selectedMercenaryClassId]);
			}
			else
			{
				// The fallback picks the first mercenary in the map and saves its class id. First
				// throws InvalidOperationException if the response contained no mercenaries.
				appUser.SelectMercenary(appUser.MercenaryClassMap.Values.First());
				PlayerPrefs.SetString("selected_user_mercenary_class_id", appUser.SelectedMercenary.ClassId);
				PlayerPrefs.Save();
			}
			
			foreach(RewardData rewardData in userCreateResponse.Rewards)
			{
				appUser.AddReward(Reward.FromRewardData(rewardData));
			}

			if(Initialized != null)
			{
				Initialized(appUser);
			}

			return appUser;
		}

		/// <summary>
		/// Follows the same steps as FromUserCreateResponse, applied to an auth response.
		/// </summary>
		public static AppUser FromUserAuthResponse(UserAuthResponse userAuthResponse)
		{
			AppUser appUser = new AppUser(
				userAuthResponse.Id,
				userAuthResponse.Name,
				userAuthResponse.Xp,
				userAuthResponse.Level,
				userAuthResponse.Elo,
				userAuthResponse.ArenaIndex,
				userAuthResponse.Uid,
				userAuthResponse.Token,
				userAuthResponse.PublicId,
				userAuthResponse.SoftCurrency,
				userAuthResponse.HardCurrency,
				userAuthResponse.TutorialComplete,
				userAuthResponse.QuestRewardPoints,
				userAuthResponse.VictoryRewardPoints,
				userAuthResponse.VictoryRewardDate,
				userAuthResponse.Medals,
				userAuthResponse.PlatformUserId,
				userAuthResponse.PlatformUserName);

			foreach (MercenaryData mercenaryData in userAuthResponse.Mercenaries)
			{
				appUser.AddMercenary(UserMercenary.FromMercenaryData(mercenaryData));
			}

			string selectedMercenaryClassId = PlayerPrefs.GetString("selected_user_mercenary_class_id", string.Empty);
			if (!string.IsNullOrEmpty(selectedMercenaryClassId) && appUser.MercenaryClassMap.ContainsKey(selectedMercenaryClassId))
			{
				appUser.SelectMercenary(appUser.MercenaryClassMap[selectedMercenaryClassId]);
			}
			else
			{
				appUser.SelectMercenary(appUser.MercenaryClassMap.Values.First());
				PlayerPrefs.SetString("selected_user_mercenary_class_id", appUser.SelectedMercenary.ClassId);
				PlayerPrefs.Save();
			}

			foreach(RewardData rewardData in userAuthResponse.Rewards)
			{
				appUser.AddReward(Reward.FromRewardData(rewardData));
			}

			if(Initialized != null)
			{
				Initialized(appUser);
			}

			return appUser;
		}

		/// <summary>
		/// A null or empty string gives DateTime.MinValue. Otherwise the value is parsed with the
		/// current culture and converted to UTC; a string without an offset is treated as local
		/// time before that conversion.
		/// </summary>
		public static DateTime ParseVictoryRewardDate(string victoryRewardDate)
		{
			return !string.IsNullOrEmpty(victoryRewardDate) ? DateTime.Parse(victoryRewardDate).ToUniversalTime() : DateTime.MinValue;
		}

		public override string ToString()
		{
			string objectAsString = string.Format("{{Id: {0}, Name: {1}, Xp: {2}, Level: {3}, Elo: {4}, ArenaIndex: {5}, Uid: {6}, Token: {7}, PublicId: {8}, SoftCurrency: {9}, HardCurrency: {10}, TutorialComplete: {11}}}, Mercenaries: [",
					Id,
					Name,
					Xp,
					Level,
					Elo,
					ArenaIndex,
					Uid,
					Token,
					PublicId,
					SoftCurrency,
					HardCurrency,
					TutorialComplete
				);

			foreach (UserMercenary userMercenary in MercenaryClassMap.Values)
			{
				objectAsString += string.Format("{0},", userMercenary.ToString());
			}

			objectAsString += "]";
			return objectAsString;
		}
	}

	namespace Config
	{
		/// <summary>
		/// Plain serializable settings object, deserialized from the config route by ConfigManager.
		/// Among its fields, ServerTime feeds the server clock offset and MinBuildVersion gates
		/// whether the model request is made.
		/// </summary>
		[Serializable]
		public class Config
		{
			public string ITunesAppId;
			public string GoogleConsoleProjectId;
			public bool RunInBackground;
			public int TargetFrameRate;
			public int VSyncCount;
			public int SleepTimeout;
			public string StaticBaseUri;
			public string BushidoBaseUri;
			public int[] BushidoCustomErrorStatusCodes;
			public bool IOSIAPEnabled;
			public bool AndroidIAPEnabled;
			public string ServerTime;
			public string FacebookUri;
			public string DiscordUri;
			public string ForumUri;
			public int ServerUpdateFrequency;
			public bool ContinuousFire;
			public bool EntityViewInterpolation;
			public float EntityViewPositionIF;
			public float EntityViewRotationIF;
			public float ProjectileViewPositionIF;
			public float ProjectileViewRotationIF;
			public float UserMercenaryViewPositionIF;
			public float UserMercenaryViewRotationIF;
			public float EntityViewPositionIFT;
			public float EntityViewRotationIFT;
			public bool Prediction;
			public float PredictionPositionIF;
			public float CollisionPredictionPositionIF;
			public float PredictionAngleIF;
			public float CollisionPredictionAngleIF;
			public float PredictionVectorLength;
			public float PredictionTargetLinearSpeedIF;
			public float CollisionPredictionTargetLinearSpeedIF;
			public float PredictionUpdateAngleIF;
			public float PredictionUpdateTargetLinearSpeedIF;
			public float ReconciliationPositionIF;
			public float ReconciliationPositionIFT;
			public float ReconciliationAngleIF;
			public float ReconciliationAngleIFT;
			public float ReconciliationTargetLinearSpeedIF;
			public float ReconciliationSpeedIF;
			public float ViewOptimisationDistance;
			public float SecondaryJoystickIF;
			public bool ShopEnabled;
			public int OrderTickThreshold;
			public int MaxProcessedUnreliableMessage;
			public int BadConnectionPingThreshold;
			public int HighLatencyCounterThreshold;
			public int PingTimeout;
			public int TcpReceiveBufferSize;
			public int TcpSendBufferSize;
			public int UdpReceiveBufferSize;
			public int UdpSendBufferSize;
			public int TimeBetweenNotificationPermissionRequest;
			public bool ReminderNotifications;
			public int ShortReminderNotificationTime;
			public int LongReminderNotificationTime;
			public string ShortNotificationLocalTime;
			public string LongNotificationLocalTime;
			public int VictoryRewardTimeout;
			public int VictoryRewardPoints;
			public bool SupplyGameModeEnabled;
			public bool SurvivalGameModeEnabled;
			public int MinBuildVersion;
			public bool ClearOldCachedBundles;
			public bool QuestsEnabled;
			public bool EnableSocialPlatform;
			public bool SocialPlatformSilentAuth;
			public int HintCount;
			public int KillXp;
			public int[] PositionXp;
			public int CompleteGameXp;
			public int[] LevelUpgradeQuestRewardPoints;
		}
	}
}
