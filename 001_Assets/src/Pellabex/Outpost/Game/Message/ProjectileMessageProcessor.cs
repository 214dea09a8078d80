/*
 * Keeps the client's projectiles in step with the server by spawning them from config, applying
 * updates and targets, removing them, and showing hit feedback. A projectile-in message builds the
 * model object from the originating weapon and the config entry named in the message. It fills the
 * object's entity state from the rest of the message, then spawns it using the config collider
 * size. Removal hands the projectile to its view's deferred destruction when a view exists, and
 * otherwise destroys the model entity directly. Impact feedback for entities found by id is
 * skipped at or beyond the configured view optimisation distance from the camera.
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
    public static class ProjectileMessageProcessor
    {
        #region Constructors & Finalisers

        static ProjectileMessageProcessor ()
        {
        }

        #endregion // Constructors & Finalisers


        #region Public Static Methods

        /// <summary>
        /// Fields are read in a fixed order: projectile id, weapon id, config id, spread flag,
        /// speed modifier, then the entity info block that ProcessEntityInfo consumes.
        /// </summary>
        public static void ProcessProjectileInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var projectileId = binaryReader.ReadInt32();
            var originatorWeaponId = binaryReader.ReadInt32();
            var cmId = binaryReader.ReadString();
            var applyRandomSpreadPattern = binaryReader.ReadBoolean();
            var speedModifier = binaryReader.ReadSingle();

            var originatorWeapon = game.GetWeapon(originatorWeaponId);
            var cmProjectile = ConfigManager.ConfigModel.GetProjectileById(cmId);

            var projectile = new Projectile(game, projectileId, cmProjectile, originatorWeapon);

            // Entity state is applied before Shared_SpawnEntity, so the entity already holds the
            // received state when it is spawned.
            gameController.ProcessEntityInfo(binaryReader, projectile, false, true);

            game.Shared_SpawnEntity(projectile, cmProjectile.ColliderRadius, cmProjectile.ColliderHeight, true);
        }


        /// <summary>
        /// When a view is present, destruction is handed to the view with the received delay and
        /// the method returns. Only when the projectile or its view cannot be found is the entity
        /// destroyed at once by id.
        /// </summary>
        public static void ProcessProjectileOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var projectileId = binaryReader.ReadInt32();
            var overrideDestructionDelayMillis = binaryReader.ReadInt64();

            var projectile = game.GetProjectile(projectileId);
            if (projectile != null)
            {
                var projectileView = gameView.GetEntityView<ProjectileView>(projectile);
                if (projectileView != null)
                {
                    projectileView.DeferredDestruction(overrideDestructionDelayMillis);
                    return;
                }
            }
            game.Shared_DestroyEntity(projectileId);
        }


        public static void ProcessProjectileUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var projectileId = binaryReader.ReadInt32();
            var projectile = game.GetProjectile(projectileId);

            gameController.ProcessEntityInfo(binaryReader, projectile, true);
        }


        /// <summary>
        /// Provides hit feedback only. Mercenaries get none here. Crates, or a tutorial target when
        /// no crate view exists, show the removed shield points as a negative whole number. Shield
        /// weapons trigger the owner's shield impact effect. For example, 12.6 points shows as -13,
        /// and Mathf.RoundToInt sends exact halves to the even integer, so 2.5 shows as -2.
        /// </summary>
        public static void ProcessProjectileImpactMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var projectileId = binaryReader.ReadInt32();
            var impactEntityId = binaryReader.ReadInt32();
            var impactCoords = binaryReader.ReadPoint();
            var shieldPointsRemoved = binaryReader.ReadSingle();

            var impactedEntity = game.GetEntity(impactEntityId);
            if (impactedEntity != null)
            {
                var distanceToCamera = GameCamera.Instance.GroundDistanceToEntity(impactedEntity);
                var optimisationDistance = ConfigManager.Config.ViewOptimisationDistance;
                // With a distance limit of 40, an entity exactly 40 away is already skipped,
                // because the test is at-or-beyond.
                if (distanceToCamera >= optimisationDistance) return; // Skip visual effect, too far from view

                switch (impactedEntity.Type)
                {
                    case EntityType.Mercenary:
                        break;

                    case EntityType.Crate:
                        var crateView = gameView.GetEntityView<CrateView>(impactedEntity);
                        if (crateView != null)
                        {
                            crateView.ShowEnergyUpdateView(-Mathf.RoundToInt(shieldPointsRemoved));
                        }
                        else
                        {
                            var tutorialTargetItemView = gameView.GetEntityView<TutorialTargetItemView>(impactedEntity);
                            if (tutorialTargetItemView != null)
                            {
                                tutorialTargetItemView.ShowEnergyUpdateView(-Mathf.RoundToInt(shieldPointsRemoved));
                            }
                        }
                        break;

                    case EntityType.Weapon:
                        var weapon = game.GetWeapon(impactEntityId);
                        // A weapon entity gets feedback only when its config marks it as a shield;
                        // hits on any other weapon are ignored.
                        var weaponIsShield = (weapon != null && weapon.CmWeapon.Shield);
                        if (weaponIsShield)
                        {
                            var mercenary = weapon.Mercenary;
                            var mercenaryView = gameView.GetMercenaryView(mercenary.Id);
                            if (mercenaryView != null) mercenaryView.ImpactShield();
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // The id may not resolve as a generic entity but still name a weapon, so the
                // shield check is repeated here. A warning is logged only when that check also
                // fails.
                var weapon = game.GetWeapon(impactEntityId);
                var weaponIsShield = (weapon != null && weapon.CmWeapon.Shield);
                if (weaponIsShield)
                {
                    var mercenary = weapon.Mercenary;
                    var mercenaryView = gameView.GetMercenaryView(mercenary.Id);
                    if (mercenaryView != null) mercenaryView.ImpactShield();
                }
                else
                {
                    Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessProjectileImpactMessage] missing entity with id {0}", impactEntityId));
                }
            }
        }


        /// <summary>
        /// Both ids are looked up up front. A missing projectile or a missing mercenary each logs
        /// its own warning and leaves the projectile's target unchanged.
        /// </summary>
        public static void ProcessProjectileSetTargetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var projectileId = binaryReader.ReadInt32();
            var targetMercenaryId = binaryReader.ReadInt32();
            
            var projectile = game.GetProjectile(projectileId);
            var targetMercenary = game.GetMercenary(targetMercenaryId);
            if (projectile != null)
            {
                if (targetMercenary != null)
                {
                    projectile.SetTarget(targetMercenary);
                }
                else
                {
                    Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessProjectileSetTargetMessage] missing mercenary with id {0}", targetMercenaryId));
                }
            }
            else
            {
                Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessProjectileSetTargetMessage] missing projectile with id {0}", projectileId));
            }
        }

        #endregion // Public Static Methods
    }
}
