/*
 * Applies server weapon messages to the client: spawning, updating and removing weapon entities,
 * setting their targets, and playing fire effects. Fire messages for multi weapons reveal the
 * firing mercenary and play its fire animation, while other fire messages are played on a turret
 * view if the weapon has one. Start and stop firing messages add and remove the weapon's visual
 * effect on the owner's view. For the local user's shield weapon they also switch the controller's
 * SendInputFireUpdateMessage flag on and off. Any fire by the local user's mercenary is also
 * dispatched as an event carrying the aiming flag.
 */
using System.IO;
using UnityEngine;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;
using Pellabex.Parzival.Event;

namespace Pellabex.Outpost.Game.Message
{
    public static class WeaponMessageProcessor
    {
        #region Private Static Constant Fields

        /// <summary>
        /// Event name raised with a null sender when the local user's mercenary fires; its argument
        /// is whether the mercenary was aiming.
        /// </summary>
        private const string EventWeaponFire = "WeaponMessageProcessor.WeaponFire";
        
        #endregion // Private Static Constant Fields


        #region Constructors & Finalisers

        static WeaponMessageProcessor ()
        {
        }

        #endregion // Constructors & Finalisers


        #region Public Static Methods

        /// <summary>
        /// Field order is mercenary id, weapon id, aiming flag, recoil angle, then multi-weapon
        /// flag. The event at the end is raised whichever branch ran and whether or not any view
        /// was found.
        /// </summary>
        public static void ProcessWeaponFireMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var mercenaryId = binaryReader.ReadInt32();
            var weaponId = binaryReader.ReadInt32();
            var currentlyAiming = binaryReader.ReadBoolean();
            var recoilAngle = binaryReader.ReadSingle();
            var isMultiWeapon = binaryReader.ReadBoolean();
            
            if (isMultiWeapon)
            {
                // This handles the effects for multi weapons
                var mercenary = game.GetMercenary(mercenaryId);
                if (mercenary != null)
                {
                    mercenary.Reveal(false); // Firing a weapon reveals the mercenary.
                }

                var mercenaryView = gameView.GetMercenaryView(mercenaryId);
                if (mercenaryView != null)
                {
                    mercenaryView.PlayFireAnimation(recoilAngle, currentlyAiming);
                }
                else
                {
                    Debug.LogWarning(string.Format("[WeaponMessageProcessor.ProcessWeaponFireMessage] missing mercenary view {0}", mercenaryId));
                }
            }
            else
            {
                var weapon = game.GetWeapon(weaponId);
                if (weapon != null)
                {
                    var turretView = gameView.GetEntityView(weapon) as TurretView; // Only Turrets should fire this way.
                    // The cast yields null for any weapon view that is not a turret, and then
                    // nothing is played.
                    if (turretView != null)
                    {
                        turretView.PlayFireAnimation();
                    }
                }
            }

            if(gameController.IsUserMercenary(mercenaryId))
            {
                EventManager.Dispatch(null, EventWeaponFire, currentlyAiming);  // Record our fire                 
            }
        }


        /// <summary>
        /// Reads the weapon id, config id, owning mercenary id, variant id and health. The weapon
        /// is built from the config entry matching both the config id and the variant, and is given
        /// its health. It is then filled from the entity info block before being spawned with the
        /// config collider size.
        /// </summary>
        public static void ProcessWeaponInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var weaponId = binaryReader.ReadInt32();
            var cmId = binaryReader.ReadString();
            var mercenaryId = binaryReader.ReadInt32();
            var cmVariantId = binaryReader.ReadUInt32();
            var health = binaryReader.ReadSingle();

            var cmWeapon = ConfigManager.ConfigModel.GetWeaponById(cmId, cmVariantId);
            var weapon = new Weapon(game, weaponId, cmWeapon, game.GetMercenary(mercenaryId), false);
            weapon.Health = health;

            gameController.ProcessEntityInfo(binaryReader, weapon);

            game.Shared_SpawnEntity(weapon, cmWeapon.ColliderRadius, cmWeapon.ColliderHeight, true);
        }


        public static void ProcessWeaponOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var weaponId = binaryReader.ReadInt32();
            var coords = binaryReader.ReadPoint();

            game.Shared_DestroyEntity(weaponId);
        }


        /// <summary>
        /// Health comes before the entity info block. Both are applied only when the weapon is
        /// known; otherwise the message is dropped.
        /// </summary>
        public static void ProcessWeaponUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var weaponId = binaryReader.ReadInt32();
            var health = binaryReader.ReadSingle();

            var weapon = game.GetWeapon(weaponId);
            if (weapon != null)
            {
                weapon.Health = health;
                gameController.ProcessEntityInfo(binaryReader, weapon, true);
            }
        }


        /// <summary>
        /// Looks up both ids and sets the target only on a weapon the game knows.
        /// </summary>
        public static void ProcessWeaponSetTargetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var weaponId = binaryReader.ReadInt32();
            var targetEntityId = binaryReader.ReadInt32();

            var weapon = game.GetWeapon(weaponId);
            var targetEntity = game.GetEntity(targetEntityId);

            if (weapon != null)
            {
                weapon.SetTarget(targetEntity);
            }
        }


        /// <summary>
        /// The visual effect is added for any weapon that has an owner with a view. The input flag
        /// is set only for the user's own shield weapon, and it stays set until the matching stop
        /// message clears it.
        /// </summary>
        public static void ProcessWeaponStartFiringMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var weaponId = binaryReader.ReadInt32();

            var weapon = game.GetWeapon(weaponId);
            if (weapon != null)
            {
                var mercenary = weapon.Mercenary;
                if (mercenary != null)
                {
                    var mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);
                    if (mercenaryView != null)
                    {
                        mercenaryView.FiringStarted();
                        mercenaryView.CreateVisualEffect(weapon);
                    }
                    if (gameController.IsUserMercenary(mercenary) && weapon.CmWeapon.Shield)
                    {
                        gameController.SendInputFireUpdateMessage = true;
                    }
                }
            }
        }


        /// <summary>
        /// Mirrors the start handler: it removes the weapon's effect and, for the user's shield
        /// weapon, clears the input flag.
        /// </summary>
        public static void ProcessWeaponStopFiringMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var weaponId = binaryReader.ReadInt32();

            var weapon = game.GetWeapon(weaponId);
            if (weapon != null)
            {
                var mercenary = weapon.Mercenary;
                if (mercenary != null)
                {
                    var mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);
                    if (mercenaryView != null)
                    {
                        mercenaryView.RemoveVisualEffect(weapon);
                    }
                    if (gameController.IsUserMercenary(mercenary) && weapon.CmWeapon.Shield)
                    {
                        gameController.SendInputFireUpdateMessage = false;
                    }
                }
            }
        }
        #endregion // Public Static Methods
    }
}
