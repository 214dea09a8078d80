/*
 * Immutable view models for the end-of-game results screen. GameResulMercenaryData holds one
 * mercenary's line, copied from a server response entry by FromUserGameResultResponseData.
 * GameResultPanelData bundles the game mode, both teams' results and mercenary lists, the
 * duration, and the player's medal, victory-point and soft-currency totals and gains for the
 * panel.
 */
using Pellabex.Outpost.Model.Net;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;
using System.Collections.Generic;

namespace Pellabex.Outpost.Model.Game
{
    /// <summary>
    /// Every property is set once in the constructor and cannot change afterwards.
    /// </summary>
    public class GameResulMercenaryData
    {
        public uint UserId { get; }
        public string ClassId { get; }
        public string Name { get; }
        public bool MVP { get; }
        public uint Medals { get; }
        public uint Xp { get; }
        public uint Level { get; }
        public int Rank { get; }
        public uint XpIncrement { get; }
        public uint LevelIncrement { get; }

        public GameResulMercenaryData(
            uint userId,
            string classId,
            string name,
            bool mVP,
            uint medals,
            uint xp,
            uint level,
            int rank,
            uint xpIncrement,
            uint levelIncrement)
        {
            UserId = userId;
            ClassId = classId;
            Name = name;
            MVP = mVP;
            Medals = medals;
            Xp = xp;
            Level = level;
            Rank = rank;
            XpIncrement = xpIncrement;
            LevelIncrement = levelIncrement;
        }

        /// <summary>
        /// Copies the response fields one to one, renaming several of them: UserName becomes Name,
        /// UserMedals becomes Medals, UserXp becomes Xp, UserLevel becomes Level, MercenaryRank
        /// becomes Rank, and the User*Increment fields become XpIncrement and LevelIncrement.
        /// </summary>
        public static GameResulMercenaryData FromUserGameResultResponseData(UserGameResultResponseData userGameResultResponseData)
        {
            return new GameResulMercenaryData(
                userGameResultResponseData.UserId,
                userGameResultResponseData.ClassId,
                userGameResultResponseData.UserName,
                userGameResultResponseData.MVP,
                userGameResultResponseData.UserMedals,
                userGameResultResponseData.UserXp,
                userGameResultResponseData.UserLevel,
                userGameResultResponseData.MercenaryRank,
                userGameResultResponseData.UserXpIncrement,
                userGameResultResponseData.UserLevelIncrement
                );
        }
    }

    /// <summary>
    /// Results and mercenaries are kept per team (Team0 and Team1). The lists are stored as passed
    /// in, so the caller must not change them afterwards if the panel should stay stable.
    /// </summary>
    public class GameResultPanelData
    {
        public GameMode GameMode { get; }
        public GameResult Team0GameResult { get; }
        public GameResult Team1GameResult { get; }
        public uint GameDuration { get; }
        public List<GameResulMercenaryData> Team0Mercenaries { get; }
        public List<GameResulMercenaryData> Team1Mercenaries { get; }
        public bool ShowRewards { get; }
        public uint Medals { get; }
        /// <summary>
        /// Unlike the other amounts here, this is signed, so it can hold a loss of medals.
        /// </summary>
        public int MedalIncrement { get; }
        public uint VictoryRewardPoints { get; }
        public uint SoftCurrency { get; }
        public uint SoftCurrencyIncrement { get; }
        public string RewardModelId { get; }

        public GameResultPanelData(
            GameMode gameMode,
            GameResult team0GameResult,
            GameResult team1GameResult,
            uint gameDuration,
            List<GameResulMercenaryData> team0Mercenaries,
            List<GameResulMercenaryData> team1Mercenaries,
            bool showRewards,
            uint medals,
            int medalIncrement,
            uint victoryRewardPoints,
            uint softCurrency,
            uint softCurrencyIncrement,
            string rewardModelId)
        {
            GameMode = gameMode;
            Team0GameResult = team0GameResult;
            Team1GameResult = team1GameResult;
            GameDuration = gameDuration;
            Team0Mercenaries = team0Mercenaries;
            Team1Mercenaries = team1Mercenaries;
            ShowRewards = showRewards;
            Medals = medals;
            MedalIncrement = medalIncrement;
            VictoryRewardPoints = victoryRewardPoints;
            SoftCurrency = softCurrency;
            SoftCurrencyIncrement = softCurrencyIncrement;
            RewardModelId = rewardModelId;
        }
    }
}
