/*
 * Holds the results matchmaking collects, all set once in the constructor: the arena found by its
 * id, the deserialized map and its name, the team and mercenary counts, and the player's mercenary
 * id.
 */
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Outpost.Game
{
    public class MatchmakingGameConfig
    {
        public CMArena CMArena { get; }
        public Map GameMap { get; }

        public int TeamCount { get; }
        public int MercenaryCount { get; }

        public int UserMercenaryId { get; }

        public string GameMapName { get; }

        public MatchmakingGameConfig(CMArena cMArena, Map gameMap, int teamCount, int mercenaryCount, int userMercenaryId, string gameMapName)
        {
            CMArena = cMArena;
            GameMap = gameMap;

            TeamCount = teamCount;
            MercenaryCount = mercenaryCount;

            UserMercenaryId = userMercenaryId;

            GameMapName = gameMapName;
        }
    }
}
