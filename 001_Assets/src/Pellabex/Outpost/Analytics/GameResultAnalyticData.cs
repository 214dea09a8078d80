/*
 * Builds flat analytics records for a finished or quit game, each through a static factory that
 * reads the game's data and the current AppUser. Any field that is not known keeps -1 or an empty
 * string, so every field always has a value. The factories fill in the user, mercenary, weapon and
 * ammo fields only when the mercenary has an equipped weapon and AppUser holds matching class
 * info. Otherwise they return a record with only Success true, PlayerMode false and the duration.
 */
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine.Analytics;

namespace Pellabex.Outpost.Analytics
{
    public class GameResultAnalyticData
    {
        /// <summary>
        /// False only when the record comes from FromUnsuccessfulGameResultResponse; the other
        /// factory paths always pass true.
        /// </summary>
        public bool Success;
        /// <summary>
        /// True only when the mercenary details were filled in.
        /// </summary>
        public bool PlayerMode;
        public float GameDuration;
        public int UserLevel;
        public string MercenaryClassId;
        public int MercenaryLevel;
        public int MercenaryMedals;
        public int MercenaryRank;
        public int Kills;
        public string LastWeaponId;
        public int LastAmmoAmount;

        /// <summary>
        /// The defaults of -1 and "" act as "not recorded" markers for any field the caller leaves
        /// out.
        /// </summary>
        public GameResultAnalyticData(bool success, 
            bool playerMode = false,
            float gameDuration = -1, 
            int userLevel = -1,
            string mercenaryClassId = "",
            int mercenaryLevel = -1,
            int mercenaryMedals = -1,
            int mercenaryRank = -1,
            int kills = -1,
            string lastWeaponId = "",
            int lastAmmoAmount = -1)
        {
            Success = success;
            PlayerMode = playerMode;
            GameDuration = gameDuration;
            UserLevel = userLevel;
            MercenaryClassId = mercenaryClassId;
            MercenaryLevel = mercenaryLevel;
            MercenaryMedals = mercenaryMedals;
            MercenaryRank = mercenaryRank;
            Kills = kills;
            LastWeaponId = lastWeaponId;
            LastAmmoAmount = lastAmmoAmount;
        }

        /// <summary>
        /// Only Success is set to false here, so GameDuration also stays at -1.
        /// </summary>
        public static GameResultAnalyticData FromUnsuccessfulGameResultResponse()
        {
            return new GameResultAnalyticData(false);
        }
        
        public static GameResultAnalyticData FromGameResultReponse(float gameDuration, GameResultResponse gameResultResponse, Mercenary mercenary)
        {
            var appUser = AppUser.Instance;
            // Looks up the current user's entry by id; if there is none, the method falls through
            // to the duration-only record.
            var userData = gameResultResponse.GetUserGameResultResponseDataForUser(appUser.Id);
            if (userData != null &&
                mercenary?.Weapon?.CmWeapon != null)
            {
                // Class, level and medals come from AppUser's stored mercenary info, not from the
                // in-game mercenary object.
                var mercenaryInfo = AppUser.Instance.GetMercenaryByClassId(mercenary.CmClass.Id);

                if (mercenaryInfo != null)
                {
                    // Only ammo for the primary weapon's calibre is counted.
                    var ammo = mercenary.GetAmmo(mercenary.Weapon.CmWeapon.Calibre);
                    var weaponId = mercenary.Weapon.CmWeapon.Id;
                    if (mercenary.ReserveWeapon != null)
                    {
                        // A reserve weapon's id is joined with an underscore, e.g. primary "a" and
                        // reserve "b" give "a_b".
                        weaponId += "_" + mercenary.ReserveWeapon.CmWeapon.Id;
                    }
                    
                    return new GameResultAnalyticData(true, true, gameDuration,
                        (int) appUser.Level,
                        mercenaryInfo.ClassId,
                        (int) mercenaryInfo.Level,
                        (int) mercenaryInfo.Medals,
                        userData.MercenaryRank,
                        mercenary.Kills,
                        weaponId,
                        ammo);
                }
		        
                // Without class info the game still counts as a success, but every mercenary field
                // keeps its marker value.
                return new GameResultAnalyticData(true, false, gameDuration); 
            }
	        
            return new GameResultAnalyticData(true, false, gameDuration);
        }
    }
    
    /// <summary>
    /// Has the same shape as the result record, but adds GameState and leaves out mercenary level
    /// and medals.
    /// </summary>
    public class GameQuitAnalyticData
    {
        public bool Success;
        public bool PlayerMode;
        public float GameDuration;
        public string GameState;
        
        public int UserLevel;
        public string MercenaryClassId;
        public int MercenaryRank;
        public int Kills;
        public string LastWeaponId;
        public int LastAmmoAmount;
        
        public GameQuitAnalyticData(bool success, 
            bool playerMode = false,
            float gameDuration = -1,
            string gameState = "", 
            int userLevel = -1,
            string mercenaryClassId = "",
            int mercenaryRank = -1,
            int kills = -1,
            string lastWeaponId = "",
            int lastAmmoAmount = -1)
        {
            Success = success;
            PlayerMode = playerMode;
            GameDuration = gameDuration;
            GameState = gameState;
            UserLevel = userLevel;
            MercenaryClassId = mercenaryClassId;
            MercenaryRank = mercenaryRank;
            Kills = kills;
            LastWeaponId = lastWeaponId;
            LastAmmoAmount = lastAmmoAmount;
        }
        
        /// <summary>
        /// No server response is read here: the rank is passed in by the caller, and only the
        /// mercenary and its weapon decide whether the full record is built.
        /// </summary>
        public static GameQuitAnalyticData FromGameQuitResponse(float gameDuration, GameControllerState state, int mercenaryRank, Mercenary mercenary)
        {
            var appUser = AppUser.Instance;
            if (mercenary?.Weapon?.CmWeapon != null)
            {
                var mercenaryInfo = AppUser.Instance.GetMercenaryByClassId(mercenary.CmClass.Id);
                if (mercenaryInfo != null)
                {
                    var ammo = mercenary.GetAmmo(mercenary.Weapon.CmWeapon.Calibre);
                    var weaponId = mercenary.Weapon.CmWeapon.Id;
                    
                    if (mercenary.ReserveWeapon != null)
                    {
                        weaponId += "_" + mercenary.ReserveWeapon.CmWeapon.Id;
                    }

                    // The controller state is stored under the name that ToString returns for it.
                    return new GameQuitAnalyticData(true, 
                        true, 
                        gameDuration,
                        state.ToString(),
                        (int) appUser.Level,
                        mercenaryInfo.ClassId, 
                        mercenaryRank, 
                        mercenary.Kills, 
                        weaponId, 
                        ammo);
                } 
                // Matching class info is missing, so the record keeps Success true and marker
                // values for the rest.
                return new GameQuitAnalyticData(true, false, gameDuration); 
            }
                    
            return new GameQuitAnalyticData(true, false, gameDuration);
        }
    }
}
