/*
 * Static handlers decode vehicle messages from a BinaryReader and apply them to the game model,
 * the controller's driving and observation state, the camera and the views. Each handler reads its
 * fields in a fixed order, so the reader must be positioned at the message body when it is called.
 * Enter and exit read every field before any lookup, then go through nested null checks on the
 * vehicle, the mercenary and their views. Camera and driving changes apply only when the local
 * user's mercenary is involved.
 */
using System.IO;
using UnityEngine;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;

namespace Pellabex.Outpost.Game.Message
{
    public class VehicleMessageProcessor
    {
        #region Constructors

        public VehicleMessageProcessor()
        {
        }

        #endregion // Constructors


        #region Public Static Methods

        /// <summary>
        /// Reads the vehicle id and a config id string, then looks the string up in the config
        /// model; only when that lookup succeeds does the controller read the remaining entity
        /// fields into a new Vehicle, so those fields stay unread otherwise.
        /// </summary>
        public static void ProcessVehicleInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            
            var vehicleId = binaryReader.ReadInt32();
            var vehicleCmId = binaryReader.ReadString();
            var cmVehicle = Model.Config.ConfigManager.ConfigModel.GetVehicleById(vehicleCmId);

            if (cmVehicle != null)
            {
                var vehicle = new Vehicle(0,null,0,0,null);
                gameController.ProcessEntityInfo(binaryReader, vehicle);
            }
        }


        /// <summary>
        /// Reads only the vehicle id from the message body.
        /// </summary>
        public static void ProcessVehicleOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var vehicleId = binaryReader.ReadInt32();
        }


        public static void ProcessVehicleUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var vehicleId = binaryReader.ReadInt32();

        }


        /// <summary>
        /// Reads the vehicle id, mercenary id, user flag and entry point before any lookup, so the
        /// whole body is consumed even when the vehicle or mercenary is unknown to the game.
        /// </summary>
        public static void ProcessVehicleEnterMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var vehicleId = binaryReader.ReadInt32();
            var mercenaryId = binaryReader.ReadInt32();

            var enteringUser = binaryReader.ReadBoolean();
            var enterPoint = binaryReader.ReadPoint();
            var vehicle = game.GetEntity(vehicleId) as Vehicle;
            if (vehicle != null)
            {
                var mercenary = game.GetMercenary(mercenaryId);
                if (mercenary != null)
                {                   
                    // Both conditions must hold, the message flag and the mercenary being the
                    // local user's; otherwise nothing here changes state, camera or views.
                    if (enteringUser && gameController.IsUserMercenary(mercenaryId))
                    {
                        // The vehicle is marked as driven by the user and mercenary observation
                        // stops before the camera retargets to the vehicle's transform.
                        gameController.SetUserDrivingVehicle(vehicle);
                        gameController.StopObservingMercenary();
                        var vehicleView = gameView.GetVehicleView(vehicleId);
                        if (vehicleView != null)
                        {
                            GameCamera.Instance.SetTarget(vehicleView.transform);

                            var mercenaryView = gameView.GetMercenaryView(mercenaryId);
                            if (mercenaryView != null)
                            {
                                mercenaryView.EnterVehicle(vehicleView, enteringUser, enterPoint);
                            }
                        }
                    }
                }
            }
        }


        public static void ProcessVehicleExitMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var vehicleId = binaryReader.ReadInt32();
            var mercenaryId = binaryReader.ReadInt32();

            var vehicle = game.GetEntity(vehicleId) as Vehicle;
            if (vehicle != null)
            {
                var mercenary = game.GetMercenary(mercenaryId);
                if (mercenary != null)
                {
                    // Driving state is cleared whenever the user drives this vehicle, whichever
                    // mercenary exits; camera and observation change only if the exiting mercenary
                    // is the user's.
                    if (gameController.IsUserDrivingVehicle(vehicle))
                    {
                        gameController.ClearUserDrivingVehicle();
                        if (gameController.IsUserMercenary(mercenaryId))
                        {
                            GameCamera.Instance.ClearZoomAngleAndFovModifiers();
                            // A living mercenary is observed again right away with zero delay; a
                            // dead one leaves observation stopped.
                            if (mercenary.Alive)
                            {
                                gameController.StartObservingMercenary(mercenaryId, true, 0f);
                            }
                            else
                            {
                                gameController.StopObservingMercenary();
                            }
                        }
                    }
                    // Runs for any mercenary found in the model, whether or not the user checks
                    // above matched.
                    var mercenaryView = gameView.GetMercenaryView(mercenaryId);
                    if (mercenaryView != null)
                    {
                        mercenaryView.ExitVehicle();
                    }
                }
            }
        }
        #endregion // Public Static Methods
    }
}
