/*
 * Applies entity visibility, interaction, explosion and explosion-impact messages to the client
 * view. Every processor reads all of its fields from the BinaryReader before any early return, so
 * the reader stays aligned with the message layout. Model entities come from game, and their
 * matching views are fetched from gameView by entity or id. Interaction feedback is shown only for
 * the user's own mercenary. Explosions and impact popups are shown only within the configured view
 * distance of the camera.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Model;
using Pellabex.Senso.Utils;
using System.IO;
using UnityEngine;

namespace Pellabex.Outpost.Game.Message
{
    public static class EntityMessageProcessor
    {
        public static void ProcessEntityVisibilityMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // The entity is looked up before the visibility flag is read; the lookup does not move
            // the reader, so the field order is unchanged.
            int entityId = binaryReader.ReadInt32();
            Entity entity = game.GetEntity(entityId);

            bool visible = binaryReader.ReadBoolean();

            // The reader is handed to ProcessEntityInfo even when entity is null, and visibility
            // is applied afterwards only to a found entity.
            gameController.ProcessEntityInfo(binaryReader, entity);

            if (entity != null)
            {
                gameView.SetEntityVisibility(entity, visible);
            }
        }

        public static void ProcessEntityInteractionStartMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int targetId = binaryReader.ReadInt32();
            float duration = binaryReader.ReadSingle();

            // Entity initiating the interaction.
            int interactorId = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetEntity(interactorId) as Mercenary;
            // Interactions started by any other entity or another player's mercenary are ignored
            // here.
            if (mercenary != null && gameController.IsUserMercenary(mercenary))
            {
                MercenaryView mercenaryView = gameView.GetMercenaryView(interactorId);
                Entity entity = game.GetEntity(targetId);
                if (entity != null)
                {
                    // Show item interation.
                    if (entity is Item)
                    {
                        ItemView itemView = gameView.GetEntityView<ItemView>(entity);
                        // The mercenary's interaction is shown only when the target's view exists,
                        // so both sides always start together.
                        if (itemView != null)
                        {
                            itemView.ShowInteraction();

                            // Notify mercenary.
                            mercenaryView.ShowInteraction(duration);
                        }
                    }
                    // Show drop crate interation.
                    else if (entity is Crate)
                    {
                        CrateView crateView = gameView.GetEntityView<CrateView>(entity);
                        if (crateView != null)
                        {
                            crateView.ShowInteraction();

                            // Notify mercenary.
                            mercenaryView.ShowInteraction(duration);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same field layout as the start message without the duration, and the same branches, so
        /// every shown interaction has a matching hide.
        /// </summary>
        public static void ProcessEntityInteractionStopMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int targetId = binaryReader.ReadInt32();

            int interactorId = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetEntity(interactorId) as Mercenary;
            if (mercenary != null && gameController.IsUserMercenary(mercenary))
            {
                MercenaryView mercenaryView = gameView.GetMercenaryView(interactorId);
                Entity entity = game.GetEntity(targetId);
                if (entity != null)
                {
                    // Targets that are neither Item nor Crate get no hide call, matching the start
                    // message.
                    if (entity is Item)
                    {
                        ItemView itemView = gameView.GetEntityView<ItemView>(entity);
                        if (itemView != null)
                        {
                            itemView.HideInteraction();

                            // Notify mercenary.
                            mercenaryView.HideInteraction();
                        }
                    }
                    else if (entity is Crate)
                    {
                        CrateView crateView = gameView.GetEntityView<CrateView>(entity);
                        if (crateView != null)
                        {
                            crateView.HideInteraction();

                            // Notify mercenary.
                            mercenaryView.HideInteraction();
                        }
                    }
                }
            }
        }

        public static void ProcessExplosionInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            float x = binaryReader.ReadSingle();
            float y = binaryReader.ReadSingle();
            float z = binaryReader.ReadSingle();
            float radius = binaryReader.ReadSingle();
            int originalHealth = binaryReader.ReadInt32();

            // Server-authority explosion type.
            string configExplosionId = binaryReader.ReadString();

            // Only x and z pass through the controller's mirroring; the height y is used as
            // received.
            x = gameController.ProcessMirrorCoordinateX(x);
            z = gameController.ProcessMirrorCoordinateZ(z);

            // The check is strict, so an explosion exactly at ViewOptimisationDistance is not
            // shown.
            if (GameCamera.Instance.GroundDistanceToPosition(new Vector3(x, y, z)) < ConfigManager.Config.ViewOptimisationDistance)
                gameView.AddExplosionView(x, y, z, radius, originalHealth, configExplosionId);
        }

        public static void ProcessExplosionImpactMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int shooterId = binaryReader.ReadInt32();
            int hitEntityId = binaryReader.ReadInt32();

            // The impact point is read before the distance check so the whole message is consumed
            // even when nothing is shown.
            Senso.Math.Point point = binaryReader.ReadPoint();

            float damage = binaryReader.ReadSingle();

            // This uses >= to return, the exact complement of the explosion check, so both
            // messages share the same visible range.
            if (GameCamera.Instance.GroundDistanceToPosition(point.ToVector3()) >= ConfigManager.Config.ViewOptimisationDistance)
                return;

            Entity entity = game.GetEntity(hitEntityId);
            if (entity != null)
            {
                // Only crate hits show a popup; other entity types fall through with no effect.
                switch (entity.Type)
                {
                    case EntityType.Crate:
                        CrateView crateView = gameView.GetEntityView<CrateView>(entity);
                        if (crateView != null)
                        {
                            // Damage is shown as a negative whole number, so 12.6 damage displays
                            // as -13.
                            crateView.ShowEnergyUpdateView(-Mathf.RoundToInt(damage));
                        }
                        break;
                }
            }
            else
            {
                // A missing hit entity is only logged; nothing else is changed.
                Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessExplosionImpactMessage] missing entity with id {0}", hitEntityId));
            }
        }
    }
}
