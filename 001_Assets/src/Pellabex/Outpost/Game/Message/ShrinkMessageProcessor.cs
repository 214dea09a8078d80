/*
 * Drives the shrinking play area from server messages: a warning announcing the next circle, the
 * circle's current state, and damage the circle deals to entities. Centres arrive in message
 * coordinates and pass through the controller's X and Z mirroring before reaching any view, while
 * radii are used as received. The warning handler feeds the same before and after circles to the
 * HUD warning, the minimap storm animation and the in-world areas.
 */
using System.IO;
using UnityEngine;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Utils;

namespace Pellabex.Outpost.Game.Message
{
    public static class ShrinkMessageProcessor
    {
        #region Constructors & Finalisers

        static ShrinkMessageProcessor ()
        {
        }

        #endregion // Constructors & Finalisers


        #region Public Static Methods

        public static void ProcessShrinkWarningMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // Field order is wait time, centre before, centre after, radius before, radius after,
            // then speed; it must match the sender exactly.
            var waitSeconds = binaryReader.ReadSingle();
            var centerBefore = binaryReader.ReadPoint();
            var centerAfter = binaryReader.ReadPoint();
            var radiusBefore = binaryReader.ReadSingle();
            var radiusAfter = binaryReader.ReadSingle();
            var speed = binaryReader.ReadSingle();

            centerBefore.X = gameController.ProcessMirrorCoordinateX(centerBefore.X);
            centerBefore.Z = gameController.ProcessMirrorCoordinateZ(centerBefore.Z);

            centerAfter.X = gameController.ProcessMirrorCoordinateX(centerAfter.X);
            centerAfter.Z = gameController.ProcessMirrorCoordinateZ(centerAfter.Z);

            // The countdown shown is rounded up to whole seconds, so a wait of 4.2 shows 5 while
            // an exact 4.0 stays 4.
            gameUIView.ShowShrinkWarning((uint) Mathf.CeilToInt(waitSeconds), centerAfter.ToVector3(), radiusAfter);
            gameUIView.MinimapView.StartStormAnimation(waitSeconds, speed, centerBefore, radiusBefore, centerAfter, radiusAfter);
            gameView.ShowShrinkWarningArea();
            // Both areas are made visible before the target and the shrink movement are set on
            // them.
            gameView.ShowShrinkArea();
            gameView.SetShrinkTargetArea(centerAfter.ToVector3(), radiusAfter);
            gameView.UpdateShrinkArea(centerBefore.ToVector3(), radiusBefore, centerAfter.ToVector3(), radiusAfter, speed, waitSeconds);
        }


        /// <summary>
        /// Sets the circle's current centre and radius directly, after mirroring the centre the
        /// same way the warning does.
        /// </summary>
        public static void ProcessShrinkMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var center = binaryReader.ReadPoint();
            var radius = binaryReader.ReadSingle();

            center.X = gameController.ProcessMirrorCoordinateX(center.X);
            center.Z = gameController.ProcessMirrorCoordinateZ(center.Z);

            gameView.ShowShrinkArea();
            gameView.SetShrinkArea(center.ToVector3(), radius);
        }


        public static void ProcessShrinkImpactMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var impactEntityId = binaryReader.ReadInt32();
            var shieldPointsRemoved = binaryReader.ReadSingle();

            var impactedEntity = game.GetEntity(impactEntityId);
            // Feedback is given only for crates within the view optimisation distance, which show
            // the removed shield points as a negative rounded number, for example 7.4 as -7. Other
            // entity types are ignored.
            if (impactedEntity != null)
            {
                var distanceToCamera = GameCamera.Instance.GroundDistanceToEntity(impactedEntity);
                var optimisationDistance = Model.Config.ConfigManager.Config.ViewOptimisationDistance;
                if (distanceToCamera >= optimisationDistance) return; // Skip visual effect, too far from view

                switch (impactedEntity.Type)
                {
                    case Senso.Model.EntityType.Crate:
                        var crateView = gameView.GetEntityView<CrateView>(impactedEntity);
                        if (crateView != null)
                        {
                            crateView.ShowEnergyUpdateView(-Mathf.RoundToInt(shieldPointsRemoved));
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                Debug.LogWarning(string.Format("[ShrinkMessageProcessor.ProcessShrinkImpactMessage] missing entity with id {0}", impactEntityId));
            }
        }

        #endregion // Public Static Methods
    }
}
