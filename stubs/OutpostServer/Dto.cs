// Stand-in for the Outpost backend (game server not rebuilt): the shapes of the JSON the client's JsonUtility reads
// (field names as the client's Pellabex.Senso.Model.Net / Pellabex.Outpost.Model.Net types declare them; dates as
// ISO 8601 UTC strings; enums as numbers). Route answers that are used once are written as anonymous objects.
using System;
using System.Linq;

namespace OutpostServer
{
    internal class MercenaryData
    {
        public uint Id;
        public string ClassId;
        public uint Xp, Level, Medals;

        public static MercenaryData From(UserMercenary m) =>
            new MercenaryData { Id = m.Id, ClassId = m.ClassId, Xp = m.Xp, Level = m.Level, Medals = m.Medals };
    }

    internal class RewardData
    {
        public uint Id;
        public string RewardId, Type, UnlockEndDate;
        public uint UserLevel;

        public static RewardData From(UserReward r) => new RewardData
        {
            Id = r.Id,
            RewardId = r.RewardId,
            Type = r.Type,
            UnlockEndDate = r.UnlockEndDate == DateTime.MinValue ? string.Empty : Dates.Format(r.UnlockEndDate),
            UserLevel = r.UserLevel
        };
    }

    internal class QuestData
    {
        public uint QuestId;
        public string QuestDifficulty;
        public int GameMode;
        public bool Skippable;
        public string TitleLocaleId, ProgressLocaleId, InfoLocaleId, Icon, Type;
        public uint QuestPoints, SoftCurrency, HardCurrency;
        public string RewardId;
        public string[] RequiredClassIds, RequiredWeaponIds, RequiredItemIds, RequiredCrateIds, RequiredItemTypes;
        public int[] RequiredCrateTypes;
        public uint Goals, Progression;
        public string SkipTimeoutEndDate;
        public float SkipCostFactor;
        public uint SkipMinimumCost;
        public string CooldownEndDate, CreationDate;

        public static QuestData From(UserQuest q, QuestRules rules) => new QuestData
        {
            QuestId = q.QuestId,
            QuestDifficulty = q.Template.QuestDifficulty,
            GameMode = rules.GameMode,
            Skippable = rules.Skippable,
            TitleLocaleId = q.Template.TitleLocaleId,
            ProgressLocaleId = rules.ProgressLocaleId,
            InfoLocaleId = rules.InfoLocaleId,
            Icon = q.Template.Icon,
            Type = q.Template.Type,
            QuestPoints = q.Template.QuestPoints,
            SoftCurrency = q.Template.SoftCurrency,
            HardCurrency = q.Template.HardCurrency,
            RewardId = string.Empty,
            RequiredClassIds = q.Template.RequiredClassIds ?? Array.Empty<string>(),
            RequiredWeaponIds = q.Template.RequiredWeaponIds ?? Array.Empty<string>(),
            RequiredItemIds = Array.Empty<string>(),
            RequiredCrateIds = Array.Empty<string>(),
            RequiredItemTypes = Array.Empty<string>(),
            RequiredCrateTypes = Array.Empty<int>(),
            Goals = q.Template.Goals,
            Progression = Math.Min(q.Progression, q.Template.Goals),
            SkipTimeoutEndDate = Dates.Format(q.SkipTimeoutEndDate),
            SkipCostFactor = rules.SkipCostFactor,
            SkipMinimumCost = rules.SkipMinimumCost,
            CooldownEndDate = q.IsClaimed ? Dates.Format(q.CooldownEndDate) : string.Empty,
            CreationDate = Dates.Format(q.CreationDate)
        };
    }

    internal class UserUpdateData
    {
        public bool UpdateXp;
        public uint Xp;
        public bool UpdateLevel;
        public uint Level;
        public bool UpdateElo;
        public uint Elo;
        public bool UpdateArenaIndex;
        public uint ArenaIndex;
        public bool UpdateSoftCurrency;
        public uint SoftCurrency;
        public bool UpdateHardCurrency;
        public uint HardCurrency;
        public bool UpdateVictoryRewardPoints;
        public uint VictoryRewardPoints;
        public bool UpdateVictoryRewardDate;
        public string VictoryRewardDate = string.Empty;
        public bool UpdateMedals;
        public uint Medals;
        public bool UpdateTutorialComplete;
        public bool TutorialComplete;
    }

    // The user's values before an operation; Diff gives the UserUpdateData of what changed since
    internal class UserSnapshot
    {
        private readonly uint xp, level, elo, arena, soft, hard, victoryPoints, medals;
        private readonly DateTime victoryDate;
        private readonly bool tutorial;

        public UserSnapshot(User u)
        {
            xp = u.Xp;
            level = u.Level;
            elo = u.Elo;
            arena = u.ArenaIndex;
            soft = u.SoftCurrency;
            hard = u.HardCurrency;
            victoryPoints = u.VictoryRewardPoints;
            victoryDate = u.VictoryRewardDate;
            medals = u.Medals;
            tutorial = u.TutorialComplete;
        }

        public UserUpdateData Diff(User u) => new UserUpdateData
        {
            UpdateXp = u.Xp != xp, Xp = u.Xp,
            UpdateLevel = u.Level != level, Level = u.Level,
            UpdateElo = u.Elo != elo, Elo = u.Elo,
            UpdateArenaIndex = u.ArenaIndex != arena, ArenaIndex = u.ArenaIndex,
            UpdateSoftCurrency = u.SoftCurrency != soft, SoftCurrency = u.SoftCurrency,
            UpdateHardCurrency = u.HardCurrency != hard, HardCurrency = u.HardCurrency,
            UpdateVictoryRewardPoints = u.VictoryRewardPoints != victoryPoints, VictoryRewardPoints = u.VictoryRewardPoints,
            UpdateVictoryRewardDate = u.VictoryRewardDate != victoryDate,
            VictoryRewardDate = u.VictoryRewardDate == DateTime.MinValue ? string.Empty : Dates.Format(u.VictoryRewardDate),
            UpdateMedals = u.Medals != medals, Medals = u.Medals,
            UpdateTutorialComplete = u.TutorialComplete != tutorial, TutorialComplete = u.TutorialComplete
        };
    }

    internal class RewardMercenaryData
    {
        public string ClassId;
        public uint Xp;
        public bool IsNew;
    }

    internal class RewardContentData
    {
        public uint SoftCurrency, HardCurrency;
        public RewardMercenaryData[] Mercenaries = Array.Empty<RewardMercenaryData>();
    }

    internal class MercenaryMedalData
    {
        public string ClassId;
        public uint Medals;
        public int MedalChange;
    }

    internal class UserGameResultResponseData
    {
        public uint UserId;
        public string ClassId, UserName;
        public uint UserXp, UserLevel, UserMedals;
        public int GameResult;
        public uint Score;
        public bool MVP;
        public byte TeamIndex, MercenaryIndex;
        public int TeamRank, MercenaryRank;
        public uint MercenaryLevel, UserXpIncrement, UserLevelIncrement;
        public int MedalIncrement;
        public uint VictoryRewardPointIncrement, SoftCurrencyIncrement;
        public int QuestCompleteCount;
        public MercenaryMedalData[] Mercenaries = Array.Empty<MercenaryMedalData>();
        public RewardData[] Rewards = Array.Empty<RewardData>();
        public UserUpdateData UserUpdateData = new UserUpdateData();
        public RewardContentData[] RewardsData = Array.Empty<RewardContentData>();
        public string[] RewardIds = Array.Empty<string>();
        public bool HasRewards;
    }

    internal class GameResultResponse
    {
        public UserGameResultResponseData[] Results = Array.Empty<UserGameResultResponseData>();
    }

    internal static class UserResponses
    {
        // The body of user/auth and user/create (UserAuthResponse / UserCreateResponse: the same fields, Auth and Games
        // only read from the first)
        public static object Profile(User u) => new
        {
            Auth = true,
            u.Id,
            u.Uid,
            u.Token,
            u.PublicId,
            u.Name,
            u.SoftCurrency,
            u.HardCurrency,
            u.PlatformUserId,
            u.PlatformUserName,
            u.Xp,
            u.Level,
            u.Elo,
            u.ArenaIndex,
            u.TutorialComplete,
            u.VictoryRewardPoints,
            VictoryRewardDate = u.VictoryRewardDate == DateTime.MinValue ? string.Empty : Dates.Format(u.VictoryRewardDate),
            QuestRewardPoints = u.QuestRewardPoints,
            u.Medals,
            u.Games,
            Mercenaries = u.Mercenaries.Select(MercenaryData.From).ToArray(),
            Rewards = u.Rewards.Select(RewardData.From).ToArray()
        };
    }
}
