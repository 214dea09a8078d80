/*
 * Reads a quest event message and hands it to the QuestManager singleton together with the
 * controller, game and UI view. The event type byte decides the payload. A Kill event carries an
 * extra special-weapon flag after the config id, and every other type carries the config id alone.
 */
using System.IO;
using UnityEngine;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Game.Message
{
    public static class QuestMessageProcessor
    {
        #region Public Static Methods

        public static void ProcessQuestEventMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // The byte is cast without a range check, so an unknown value falls through to the
            // default branch.
            var type = (QuestEventType) binaryReader.ReadByte();
            var cmId = binaryReader.ReadString();
            QuestEventData questEventData;
            switch (type)
            {
                case QuestEventType.Kill:
                    var isSpecialWeapon = binaryReader.ReadBoolean();
                    questEventData = new QuestInGameEventData(cmId, isSpecialWeapon);
                    break;
                
                default:
                    questEventData = new QuestInGameEventData(cmId);
                    break;
            }
            QuestManager.Instance.ProcessQuestInGameEvent(type, questEventData, gameController, game, gameUIView);
        }

        #endregion // Public Static Methods
    }
}
