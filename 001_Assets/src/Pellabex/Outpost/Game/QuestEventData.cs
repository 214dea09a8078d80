/*
 * Payload types for quest events: an empty base class and two read-only subclasses. One holds an
 * in-game event's config id and special-weapon flag, and the other wraps a game result response.
 */
using UnityEngine;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Game
{
    public class QuestEventData
    {
        public QuestEventData()
        {
        }
    }
    
    public class QuestInGameEventData : QuestEventData
    {
        /// <summary>
        /// The flag defaults to false, so callers without kill details can pass the id alone.
        /// </summary>
        public QuestInGameEventData(string cmId, bool isSpecialWeapon = false)
        {
            CmId = cmId;
            IsSpecialWeapon = isSpecialWeapon;
        }

        public string CmId { get; }
        public bool IsSpecialWeapon { get; }
    }

    public class QuestGameResultEventData : QuestEventData
    {
        public QuestGameResultEventData(UserGameResultResponseData userGameResultResponseData)
        {
            UserGameResultResponseData = userGameResultResponseData;
        }

        public UserGameResultResponseData UserGameResultResponseData { get; }
    }
}
