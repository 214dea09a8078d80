/*
 * Read-only record of one user's outcome in a game, set once through the constructor and exposed
 * through get-only properties. It keeps the GameMode and GameResult enums, which
 * UserGameResultRequestData.FromUserGameResult casts to int when building the web request. Only
 * the references are fixed: the WeaponKills, CratesCollected and ItemsCollected dictionaries are
 * stored as given. Anyone holding them can still change their contents, including through request
 * data built from this object.
 */
using Pellabex.Senso.Model.Net;
using System.Collections.Generic;

namespace Pellabex.Senso.Model
{
  public class UserGameResult
  {
    /// <summary>
    /// No argument is checked, so null dictionaries or a null ClassId are stored and later passed
    /// on unchanged.
    /// </summary>
    public UserGameResult(GameMode gameMode, uint userId, string classId, GameResult gameResult, uint score, bool mVP, byte teamIndex, byte mercenaryIndex, int teamRank,
                          int mercenaryRank, byte teamCount, byte mercenaryCount, int kills, Dictionary<string, int> weaponKills, int deaths, int crates,
                          Dictionary<string, int> cratesCollected, int specials, Dictionary<string, int> itemsCollected)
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

    public GameMode GameMode { get; }
    public uint UserId { get; }
    public string ClassId { get; }
    public GameResult GameResult { get; }
    public uint Score { get; }
    public bool MVP { get; }
    public byte TeamIndex { get; }
    public byte MercenaryIndex { get; }
    public int TeamRank { get; }
    public int MercenaryRank { get; }
    public byte TeamCount { get; }
    public byte MercenaryCount { get; }
    public int Kills { get; }
    public Dictionary<string, int> WeaponKills { get; }
    public int Deaths { get; }
    public int Crates { get; }
    public Dictionary<string, int> CratesCollected { get; }
    public int Specials { get; }
    public Dictionary<string, int> ItemsCollected { get; }
  }
}
