/*
 * Wire data for submitting bet results and reading the reply. BetResultRequest wraps a token, a
 * model version and one UserBetResultRequestData per user. BetResultResponse returns per-user rows
 * that also carry the user name, a soft currency increment, a quest count and a UserUpdateData,
 * and it can pick one user's row out of the response.
 */
using System;
using System.Linq;

namespace Pellabex.Senso.Model.Net
{
  [Serializable]
  public class UserBetResultRequestData
  {
    public uint UserId;
    public bool TeamBet;
    public uint TotalTeamBets;
    public uint DeathBets;
    public uint DeathBetsWin;

    public UserBetResultRequestData(uint userId, bool teamBet, uint totalTeamBets, uint deathBets, uint deathBetsWin)
    {
      UserId = userId;
      TeamBet = teamBet;
      TotalTeamBets = totalTeamBets;
      DeathBets = deathBets;
      DeathBetsWin = deathBetsWin;
    }
  }

  [Serializable]
  public class BetResultRequest : WebServiceRequestData
  {
    public string Token;
    public int ModelVersion;
    public UserBetResultRequestData[] Results;

    public BetResultRequest(string token, int modelVersion, UserBetResultRequestData[] results)
    {
      Token = token;
      Results = results;
      ModelVersion = modelVersion;
    }
  }

  [Serializable]
  public class UserBetResultResponseData
  {
    public uint UserId;
    public string UserName;
    public bool TeamBet;
    public uint TotalTeamBets;
    public uint DeathBets;
    public uint DeathBetsWin;
    public uint SoftCurrencyIncrement;
    public uint QuestCompleteCount;
    public UserUpdateData UserUpdateData;
  }

  [Serializable]
  public class BetResultResponse : WebServiceResponseData
  {
    public UserBetResultResponseData[] Results;

    /// <summary>
    /// Returns the first row whose UserId matches, or null when none does. When Results is null,
    /// the LINQ call throws ArgumentNullException.
    /// </summary>
    public UserBetResultResponseData GetUserBetResultResponseDataForUser(uint userId)
    {
      return Results.FirstOrDefault(result => result.UserId == userId);
    }
  }
}
