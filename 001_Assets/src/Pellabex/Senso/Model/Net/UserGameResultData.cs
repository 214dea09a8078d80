/*
 * Converts per-user match results into a request for the web service and shapes the reply.
 * GameResultRequest.FromUserGameResults turns each UserGameResult into a
 * UserGameResultRequestData, casting GameMode and GameResult to int, and packs the rows with a
 * token and a model version. On the reply side, FilterForUser builds a copy in which only one user
 * keeps a full row, and GetUserGameResultResponseDataForUser looks up a single row. The request
 * data holds the same dictionary objects as its source, so a change to either shows in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pellabex.Senso.Model.Net
{
  [Serializable]
  public class UserGameResultRequestData
  {
    public int GameMode;
    public uint UserId;
    public string ClassId;
    public int GameResult;
    public uint Score;
    public bool MVP;
    public byte TeamIndex;
    public byte MercenaryIndex;
    public int TeamRank;
    public int MercenaryRank;
    public byte TeamCount;
    public byte MercenaryCount;

    public int Kills;
    public Dictionary<string, int> WeaponKills;
    public int Deaths;
    public int Crates;
    public Dictionary<string, int> CratesCollected;
    public int Specials;
    public Dictionary<string, int> ItemsCollected;

    public UserGameResultRequestData(int gameMode, uint userId, string classId, int gameResult, uint score, bool mVP, byte teamIndex, byte mercenaryIndex,
                                     int teamRank, int mercenaryRank, byte teamCount, byte mercenaryCount, int kills, Dictionary<string, int> weaponKills,
                                     int deaths, int crates, Dictionary<string, int> cratesCollected, int specials, Dictionary<string, int> itemsCollected)
    {
      GameMode = gameMode;
      UserId = userId;
      ClassId = classId;
      GameResult = gameResult;
      Score = score;
      MVP = mVP;
      TeamIndex = teamIndex;
      MercenaryIndex = mercenaryIndex;
      TeamRank = teamRank;
      MercenaryRank = mercenaryRank;
      TeamCount = teamCount;
      MercenaryCount = mercenaryCount;
      Kills = kills;
      WeaponKills = weaponKills;
      Deaths = deaths;
      Crates = crates;
      CratesCollected = cratesCollected;
      Specials = specials;
      ItemsCollected = itemsCollected;
    }

    /// <summary>
    /// Maps the result field by field. The three dictionaries are passed by reference, not copied.
    /// A null result throws NullReferenceException on the first property read.
    /// </summary>
    public static UserGameResultRequestData FromUserGameResult(UserGameResult result)
    {
      return new UserGameResultRequestData((int)result.GameMode, result.UserId, result.ClassId, (int)result.GameResult, result.Score, result.MVP,
                                           result.TeamIndex, result.MercenaryIndex, result.TeamRank, result.MercenaryRank, result.TeamCount, result.MercenaryCount,
                                           result.Kills, result.WeaponKills, result.Deaths, result.Crates, result.CratesCollected, result.Specials, result.ItemsCollected);
    }
  }

  [Serializable]
  public class GameResultRequest : WebServiceRequestData
  {
    public string Token;
    public int ModelVersion;
    public UserGameResultRequestData[] Results;

    public GameResultRequest(string token, int modelVersion, UserGameResultRequestData[] results)
    {
      Token = token;
      Results = results;
      ModelVersion = modelVersion;
    }

    public static GameResultRequest FromUserGameResults(string token, int modelVersion, Dictionary<uint, UserGameResult> userGameResults)
    {
      List<UserGameResultRequestData> results = new List<UserGameResultRequestData>();
      // Only the dictionary values are used, and the uint keys are dropped. The array follows
      // Dictionary enumeration order, which is not guaranteed to match insertion order, so a row's
      // position in Results says nothing about its key.
      foreach (UserGameResult result in userGameResults.Values)
      {
        results.Add(UserGameResultRequestData.FromUserGameResult(result));
      }
      return new GameResultRequest(token, modelVersion, results.ToArray());
    }
  }

  [Serializable]
  public class UserGameResultResponseData
  {
    public uint UserId;
    public string ClassId;
    public string UserName;
    public uint UserXp;
    public uint UserLevel;
    public uint UserMedals;
    public int GameResult;
    public uint Score;
    public bool MVP;
    public byte TeamIndex;
    public byte MercenaryIndex;
    public int TeamRank;
    public int MercenaryRank;
    public uint MercenaryLevel;
    public uint UserXpIncrement;
    public uint UserLevelIncrement;
    public int MedalIncrement;
    public uint VictoryRewardPointIncrement;
    public uint SoftCurrencyIncrement;
    public int QuestCompleteCount;
    public MercenaryMedalData[] Mercenaries;

    public RewardData[] Rewards;
    public UserUpdateData UserUpdateData;
    public RewardContentData[] RewardsData;
    public string[] RewardIds;
    public bool HasRewards;
  }

  [Serializable]
  public class GameResultResponse : WebServiceResponseData
  {
    public UserGameResultResponseData[] Results;

    /// <summary>
    /// Returns a new response whose array has the same length and order as this one. Each entry
    /// whose UserId matches is the same object as here; every other entry is a stripped copy. For
    /// example, with rows for users 5 and 9 filtered for 9, index 0 becomes a copy of user 5's row
    /// and index 1 is user 9's original row. If no row matches, all rows are stripped. A null
    /// Results array or a null row throws NullReferenceException.
    /// </summary>
    public GameResultResponse FilterForUser(uint userId)
    {
      GameResultResponse filteredResponse = new GameResultResponse { Results = new UserGameResultResponseData[Results.Length] };
      for (int i = 0; i < Results.Length; i++)
      {
        UserGameResultResponseData result = Results[i];
        if (result.UserId == userId)
        {
          filteredResponse.Results[i] = result;
        }
        else
        {
          // The copy leaves Mercenaries, Rewards and UserUpdateData null for other users. The
          // RewardsData and RewardIds arrays are shared with the original row, not copied.
          UserGameResultResponseData filteredResult = new UserGameResultResponseData
          {
            UserId = result.UserId,
            ClassId = result.ClassId,
            UserName = result.UserName,
            UserXp = result.UserXp,
            UserLevel = result.UserLevel,
            UserMedals = result.UserMedals,
            GameResult = result.GameResult,
            Score = result.Score,
            MVP = result.MVP,
            TeamIndex = result.TeamIndex,
            MercenaryIndex = result.MercenaryIndex,
            TeamRank = result.TeamRank,
            MercenaryRank = result.MercenaryRank,
            MercenaryLevel = result.MercenaryLevel,
            UserXpIncrement = result.UserXpIncrement,
            UserLevelIncrement = result.UserLevelIncrement,
            MedalIncrement = result.MedalIncrement,
            VictoryRewardPointIncrement = result.VictoryRewardPointIncrement,
            SoftCurrencyIncrement = result.SoftCurrencyIncrement,
            QuestCompleteCount = result.QuestCompleteCount,
            RewardsData = result.RewardsData,
            RewardIds = result.RewardIds,
            HasRewards = result.HasRewards
          };
          filteredResponse.Results[i] = filteredResult;
        }
      }
      return filteredResponse;
    }

    /// <summary>
    /// Uses the same lookup as the bet response: it returns the first matching row, or null if none
    /// matches, and throws ArgumentNullException when Results is null.
    /// </summary>
    public UserGameResultResponseData GetUserGameResultResponseDataForUser(uint userId)
    {
      return Results.FirstOrDefault(result => result.UserId == userId);
    }
  }
}
