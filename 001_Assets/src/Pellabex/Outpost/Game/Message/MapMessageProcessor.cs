/*
 * Updates the tile map when tiles are destroyed or regrow. Destroyed tiles are applied to the
 * model at once with their raw wire coordinates. Their mirrored view coordinates are collected in
 * a shared static list as flat x,z pairs. EndBatch then sends the whole list to the view in one
 * call, so StartBatch must come before a batch's destroy messages and EndBatch after them.
 * Regenerated tiles bypass the batch and update the model and view immediately.
 */
using System.Collections.Generic;
using System.IO;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;

namespace Pellabex.Outpost.Game.Message
{
    public class MapMessageProcessor
    {
        
        /// <summary>
        /// Flat list of mirrored x,z pairs. It is cleared only by StartBatch, so it keeps its
        /// contents after EndBatch.
        /// </summary>
        private static List<int> coordinates = new List<int>();
        
        public MapMessageProcessor()
        {
            
        }

        public static void StartBatch()
        {
            coordinates.Clear();
        }

        public static void EndBatch(GameView gameView)
        {
            if (coordinates.Count > 0)
            {
                // Count is the number of tiles. For three destroyed tiles the list holds six ints
                // [x0,z0,x1,z1,x2,z2], and the view receives 3 with that array.
                gameView.DestroyTile(coordinates.Count / 2, coordinates.ToArray());
            }
        }
        
        public static void ProcessTileDestroyedMessage(BinaryReader binaryReader, 
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var x = binaryReader.ReadInt32();
            var z = binaryReader.ReadInt32();

            // The view gets mirrored coordinates, while the model below gets the unmirrored ones
            // read from the message.
            coordinates.Add(gameController.ProcessMirrorCoordinateX(x));
            coordinates.Add(gameController.ProcessMirrorCoordinateZ(z));

            game.DestroyTile(x, z);
        }

        public static void ProcessTileRegeneratedMessage(BinaryReader binaryReader, 
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var x = binaryReader.ReadInt32();
            var z = binaryReader.ReadInt32();

            game.RegenerateTile(x, z);
            gameView.RegenerateTile(gameController.ProcessMirrorCoordinateX(x), gameController.ProcessMirrorCoordinateZ(z));
        }
        
    }
}
