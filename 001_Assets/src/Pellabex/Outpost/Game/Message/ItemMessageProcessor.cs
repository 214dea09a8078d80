/*
 * Turns item messages from a binary stream into changes to the shared game model. Each handler
 * reads its fields in a fixed order. Spawn and update messages then pass the same reader to
 * GameController.ProcessEntityInfo, which reads the entity's remaining state. Removal also ties
 * into the tutorial: if the removed item is the controller's target item, the movement line is
 * hidden and the fire hint is shown.
 */
using System.IO;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Utils;

namespace Pellabex.Outpost.Game.Message
{

    public static class ItemMessageProcessor
    {

        static ItemMessageProcessor()
        {

        }

        public static void ProcessItemInMessage(BinaryReader binaryReader, 
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // Wire order for a new item: id (int), item type (byte), config id (string), amount
            // (float), then the entity block that ProcessEntityInfo reads.
            var id = binaryReader.ReadInt32();
            var itemType = (ItemType)binaryReader.ReadByte();
            var configId = binaryReader.ReadString();
            var amount = binaryReader.ReadSingle();

            Item item = null;

            // An unknown config id gives a null lookup, so no item is created and nothing is
            // spawned.
            var cmItem = ConfigManager.ConfigModel.GetItemById(configId);
            if (cmItem != null)
            {
                item = new Item(game, id, cmItem, amount);
            }

            if (item != null)
            {
                // The entity block has to be read before spawning so that the item enters the game
                // with its server state already set.
                gameController.ProcessEntityInfo(binaryReader, item, false, false);
                // Every item uses a fixed collider of 0.2 by 0.2 rather than a size from config.
                game.Shared_SpawnEntity(item, 0.2f, 0.2f);
            }
        }

        public static void ProcessItemOutMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var position = binaryReader.ReadPoint();

            game.Shared_DestroyEntity(id);
            
            // The target item is the one chosen by the tutorial search in the grounded handler.
            if (gameController.HasTargetItem &&
                gameController.TargetItem.Id == id)
            {
                gameView.HideMovementLine();
                gameUIView.ControlView.ShowFireTutorialText();
            }
        }

        public static void ProcessItemUpdateMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var item = game.GetItem(id);

            // The update flag is true here, unlike the spawn path. The item is passed as looked up
            // by id.
            gameController.ProcessEntityInfo(binaryReader, item, true);
        }
    }
}
