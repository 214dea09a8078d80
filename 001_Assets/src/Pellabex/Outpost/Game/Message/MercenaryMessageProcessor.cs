/*
 * Turns mercenary messages from a binary stream into updates to the game model, the views, the
 * camera, the input manager and the HUD. Each handler reads its fields in a fixed wire order.
 * Several hand the same reader to GameController.ProcessEntityInfo partway through, so fields
 * after that call are read only once the entity block has been consumed. Most handlers look up the
 * mercenary by id and skip model changes when it is absent. Extra steps apply when the id belongs
 * to the local user's mercenary: enabling or disabling fire, steering the camera, or updating HUD
 * controls. A static dictionary is reused across ammo updates, and a named event is dispatched
 * when the user's mercenary dies.
 */
using System.Collections.Generic;
using System.IO;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;
using UnityEngine;

namespace Pellabex.Outpost.Game.Message
{
    public static class MercenaryMessageProcessor
    {
        // Game Events
        public const string EventUserDeath = "MercenaryMessageProcessor.EventOnUserDeath";
        /// <summary>
        /// Scratch map from ammo type to amount. It is cleared and refilled on each user info
        /// message instead of being allocated anew, and its contents are valid only until the next
        /// such message.
        /// </summary>
        private static readonly Dictionary<int, int> processUserMercenaryInfoMessageAmmoAmount;

        static MercenaryMessageProcessor()
        {
            processUserMercenaryInfoMessageAmmoAmount = new Dictionary<int, int>();
        }

        public static void ProcessMercenaryInMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // Wire order: id, class id, gender, config id, nickname, the entity block, weapon id,
            // special weapon id, active flag.
            var id = binaryReader.ReadInt32();
            var classId = binaryReader.ReadUInt32();
            var gender = binaryReader.ReadByte();
            var configId = binaryReader.ReadString();
            var nickname = binaryReader.ReadString();
            // The class config also supplies the collider radius and height used when spawning
            // below.
            var itemAndEffect = ConfigManager.ConfigModel.GetClassById(configId, classId);
            var mercenary = new Mercenary(id, classId, itemAndEffect, game, nickname, gender, -1);

            // The entity block sits between the nickname and the weapon ids in the stream, so this
            // call must come before the two weapon reads.
            gameController.ProcessEntityInfo(binaryReader, mercenary, false, true);

            var weaponId = binaryReader.ReadInt32();
            var specialWeaponId = binaryReader.ReadInt32();
            mercenary.Weapon.Id = weaponId;
            mercenary.SpecialWeapon.Id = specialWeaponId;

            // The local user's mercenary is registered, and input is turned on, only when its own
            // spawn message arrives.
            if (id == gameController.UserMercenaryId)
            {
                gameController.SetUserMercenary(mercenary);
                gameController.GameInputManager.Enable();
            }

            var active = binaryReader.ReadBoolean();
            
            // The active flag is passed into the spawn. Inactive mercenaries are additionally
            // moved to a fixed point below.
            game.Shared_SpawnEntity(mercenary, itemAndEffect.ColliderRadius, itemAndEffect.ColliderHeight, active);
            
            var mercenaryView = gameView.GetMercenaryView(id);
            if (mercenaryView != null)
            {
                mercenaryView.Show();
            }
            
            // Deactivated by default if recovering during gameplay
            if (!active)
            {
                mercenary.Collider.Position = new Point(-50, 0, -50);
            }
            
            if (gameUIView.MapDeployPanelView != null)
            {
                // Shows how many mercenaries are in the game against the total (for example 3 of
                // 8) and adds a row for this nickname, marked when it is the user's.
                gameUIView.MapDeployPanelView.UpdateDeployedMercenaryCount((uint)game.Mercenaries.Count, (uint)game.TotalMercenaryCount);
                gameUIView.MapDeployPanelView.AddUserDeployInfoItem(nickname, gameController.UserMercenaryId == id);
            }
        }

        public static void ProcessUserMercenaryInfoMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // Wire order: six floats (hp, fuel, heat, battery, weapon charge, special charge), an
            // ammo entry count N, then N pairs of ammo type and amount.
            var hp = binaryReader.ReadSingle();
            var fuel = binaryReader.ReadSingle();
            var heat = binaryReader.ReadSingle();
            var bat = binaryReader.ReadSingle();
            var weaponCharge = binaryReader.ReadSingle();
            var specialWeaponCharge = binaryReader.ReadSingle();
            var ammoCounts = binaryReader.ReadInt32();

            // All ammo pairs are read before the null check, so the stream is fully consumed even
            // when no user mercenary exists yet. A repeated ammo type within one message makes Add
            // throw.
            processUserMercenaryInfoMessageAmmoAmount.Clear();
            for (var i = 0; i < ammoCounts; i++)
            {
                var ammoType = binaryReader.ReadInt32();
                var amount = binaryReader.ReadInt32();
                processUserMercenaryInfoMessageAmmoAmount.Add(ammoType, amount);
            }

            var mercenary = gameController.UserMercenary;

            if (mercenary == null)
            {
                return;
            }
            
            mercenary.UpdateEnergy(hp, fuel, heat, bat);
            
            mercenary.Weapon.UpdateEnergy(weaponCharge);
            mercenary.SpecialWeapon.UpdateEnergy(specialWeaponCharge);

            mercenary.UpdateAmmo(processUserMercenaryInfoMessageAmmoAmount);

            // The HUD shows only ammo types 1, 2 and 3. Any other types in the message are still
            // stored on the mercenary.
            gameUIView.ControlView.SetAmmo(mercenary.GetAmmo(1), mercenary.GetAmmo(2),
                mercenary.GetAmmo(3));
            
            mercenary.SpecialWeapon.UpdateEnergy(specialWeaponCharge);
            
            // While the mercenary holds a flare, the special button keeps its flare state, which
            // the flare status handler sets. Otherwise the fill tracks the charge, and special
            // fire is allowed only at full charge: 0.75 disables it, 1.0 enables it.
            if (!mercenary.HasFlare)
            {
                gameUIView.ControlView.UpdateSpecialWeaponButtonViewFill(specialWeaponCharge);
                mercenary.UpdateSpecialFill(specialWeaponCharge);
                if (specialWeaponCharge >= 1.0f)
                {
                    gameController.GameInputManager.EnableSpecialFire();
                }
                else
                {
                    gameController.GameInputManager.DisableSpecialFire();
                }
            }
        }

        public static void ProcessMercenaryOutMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var mercenary = game.GetMercenary(id);

            if (mercenary != null)
            {
                // In survival, a teammate other than the user leaving the game removes the
                // teammate compass.
                if (game.Mode == GameMode.Survival &&
                    gameController.IsUserMercenaryTeam(mercenary.TeamIndex) &&
                    !gameController.IsUserMercenary(mercenary))
                {
                    gameUIView.HideTeamMateCompass();
                }
            }
            
            // Usually when a mercenaries disconnect from the game they should
            // only invoke destroy on the Mercenary* and it's position 
            // and rotation classes from the Game.cs not from the GameView.cs
            // so we call destroy manually
            if (gameController.IsUserMercenary(id))
            {
                // When the user's own mercenary leaves, all input is switched off.
                gameController.GameInputManager.Disable();
            }
            gameView.RemoveMercenaryView(game.GetMercenary(id));
        }

        public static void ProcessMercenaryUpdateMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var mercenary = game.GetMercenary(id);

            // The entity block comes before the speed float. The speed is always read to keep the
            // stream aligned, but it is applied only if the mercenary exists.
            gameController.ProcessEntityInfo(binaryReader, mercenary, true);

            var fixedForwardSpeed = binaryReader.ReadSingle();

            if (mercenary != null)
            {
                mercenary.FixedForwardSpeed = fixedForwardSpeed;
            }
        }

        public static void ProcessMercenarySetTeamMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var teamIndex = binaryReader.ReadByte();
            var mercenary = game.GetMercenary(id);
            
            if (mercenary != null)
            {
                // The status of every mercenary in that team may change, so every member's view is
                // refreshed below, not just this one's.
                mercenary.SetTeam(teamIndex);

                // set the mercenary view status can have changed 
                // for all agents in the team it is cheaper this way
                var teamMercenaries = game.TeamMercenaries(teamIndex);
                foreach (var teamMercenary in teamMercenaries)
                {
                    var teamMercenaryView = gameView.GetMercenaryView(teamMercenary.Id);
                    if (teamMercenaryView != null)
                    {
                        teamMercenaryView.RefreshMercenaryStatusView();
                        
                        // if it is my team show compass (sync with dead packet 
                        // to hide)
                        if (gameController.IsUserMercenaryTeam(teamMercenary.TeamIndex) && 
                            !gameController.IsUserMercenary(teamMercenary) && 
                            teamIndex != 255)
                        {
                            gameUIView.ShowTeamMateCompass(teamMercenaryView);
                        }
                    }
                }
                
            }
        }
        
        public static void ProcessMercenaryRespawnMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var mercenary = game.GetMercenary(id);
            
            // The entity block is read before the null check so that the stream is consumed even
            // for an unknown id.
            gameController.ProcessEntityInfo(binaryReader, mercenary, false, true);
            
            if (mercenary == null)
            {
                return;
            }
            
            // Alive must be set before the respawn event is raised, so that listeners see the
            // mercenary as alive.
            mercenary.Alive = true;
            mercenary.ExternalDispatchRespawnedEvent();
        }

        public static void ProcessMercenaryDeadMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // Wire order: victim id, killer id, respawn delay (float), death position.
            var id = binaryReader.ReadInt32();
            var killerId = binaryReader.ReadInt32();
            var noDeathDelay = binaryReader.ReadSingle();
            var position = binaryReader.ReadPoint();
            
            var mercenary = game.GetMercenary(id);
            var killerMercenary = game.GetMercenary(killerId);

            if (mercenary != null)
            {
                // Death handling runs only when both victim and killer are known. Otherwise only
                // the vignette and survival score steps at the end run.
                if (killerMercenary != null)
                {
                    mercenary.Alive = false;
                    
                    if (gameController.IsUserMercenary(id))
                    {
                        GameCamera.Instance.ClearZoomAngleAndFovModifiers();
                        // A kill counts as suicide when the killer id equals the victim id. That
                        // flag is the payload of the user death event.
                        var isSuicide = killerId == id;

                        EventManager.Dispatch(null, EventUserDeath, isSuicide, null);
                    }

                    var mercenaryView = gameView.GetMercenaryView(id);
                    if (mercenaryView != null)
                    {
                        // The server's death position is applied to the collider, and the view is
                        // forced to update, before the death effect plays. This puts the effect at
                        // that position.
                        mercenary.Collider.Position = position;
                        mercenaryView.ForceUpdate();
                        mercenaryView.ProcessDead();

                        // A camera watching the victim moves to the killer. After a suicide it
                        // moves to the first alive mercenary whose view is not hidden. If no such
                        // mercenary exists, observation stays unchanged.
                        if (gameController.ObservedMercenaryId == id)
                        {
                            if (mercenary != killerMercenary)
                            {
                                gameController.StartObservingMercenary(killerId, false);
                            }
                            else
                            {
                                foreach (var agent in game.Mercenaries.Values)
                                {
                                    if (agent.Alive)
                                    {
                                        var agentView = gameView.GetMercenaryView(agent.Id);
                                        if (agentView != null && !agentView.Hidden)
                                        {
                                            gameController.StartObservingMercenary(agentView.Mercenary.Id, false);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    //  Suicides don't add points to the killer, the frag list
	                //	should show it as killed by himself
	                if (mercenary != killerMercenary)
                    {
                        killerMercenary.Kills++;
                    }

                    gameUIView.AddFragView(killerMercenary, mercenary);
                    
                    if (gameController.IsUserMercenary(id) && noDeathDelay > 0)
                    {
                        gameController.DeactivateSpecialFire(false);
                        // The countdown is the delay rounded to a whole number plus one. For
                        // example, a delay of 2.4 rounds to 2 and shows 3.
                        gameUIView.ShowCountdown((uint) Mathf.RoundToInt(noDeathDelay) + 1, "game_respawn_countdown", true);
                    }
                    
                    if (game.Mode == GameMode.Survival &&
                        gameController.IsUserMercenaryTeam(mercenary.TeamIndex) &&
                        !gameController.IsUserMercenary(mercenary))
                    {
                        gameUIView.HideTeamMateCompass();
                    }
                }
            }

            // This step runs even when the victim or killer could not be found, so the user's
            // vignette is always cleared on their own death message.
            if (gameController.IsUserMercenary(id))
            {
                UIManager.HideVignette();
            }

            if (gameController.GameMode == GameMode.Survival)
            {
                // The score pairs the kill count of the user's team (0 when the user has no
                // mercenary) with the number of mercenaries still alive.
                var myKills = (uint) (gameController.HasUserMercenary ?
                    game.TeamKillCount(gameController.UserMercenary.TeamIndex) :
                    0);
                var alive = (uint) game.AliveMercenaryCount();
                gameUIView.SetSurvivalScore(myKills, alive);
            }
        }

        public static void ProcessMercenaryEffectTriggeredMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var mercenary = game.GetMercenary(id);

            var effect = binaryReader.ReadString();
            var duration = binaryReader.ReadInt32();

            // The effect string has the form type or type:flags. Flags is a decimal byte: bit 0
            // means ignore shields, bit 1 stun, bit 2 precise hit. For example, "damage:5" is
            // binary 101, which sets ignoreShields and preciseHit. A missing flags part gives 0,
            // and a non-numeric one makes byte.Parse throw.
            var splits = effect.Split(':');
            var type = splits[0];
            var damageType = splits.Length > 1 ? byte.Parse(splits[1]) : (byte)0;
            
            var ignoreShields = (damageType & (1 << 0)) > 0;
            var stun = (damageType & (1 << 1)) > 0;
            var preciseHit = (damageType & (1 << 2)) > 0;

            if (mercenary != null)
            {
                // Status effects change the model regardless of distance. Only the visual feedback
                // after the distance check can be skipped.
                switch (type)
                {
                    case "stun":
                        mercenary.Stun(duration);
                        break;
                    case "confusion":
                        mercenary.Confusion(duration);
                        break;
                    case "anchor":
                        mercenary.Anchor(duration);
                        break;
                    case "invulnerability":
                        mercenary.SetInvulnerability(duration);
                        break;
                }
                 
                // Damage and heal visuals are skipped for mercenaries at or beyond the view
                // optimisation distance from the camera.
                if (GameCamera.Instance.GroundDistanceToEntity(mercenary) >=
                    ConfigManager.Config.ViewOptimisationDistance)
                {
                    return;
                }

                switch (type)
                {
                    case "damage":
                        var mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);

                        if (mercenaryView != null)
                        {
                            if (!gameController.IsUserMercenary(id))
                            {
                                // For damage effects the duration field carries the amount. A
                                // value of 30 is shown as a -30 popup on other mercenaries but not
                                // on the user's own.
                                mercenaryView.ShowEnergyUpdateView(
                                    -Mathf.RoundToInt(duration),
                                    ignoreShields,
                                    stun,
                                    preciseHit);
                            }
                            
                            // Vignette effect only applies to the user
                            if (gameController.IsUserMercenary(id))
                            {
                                UIManager.ShowVignetteEffect(VignetteEffect.Damage, -1.0f);
                            }

                            mercenaryView.ShowDamage();
                        }
                        break;
                    case "heal":
                        mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);

                        if (mercenaryView != null)
                        {
                            mercenaryView.ShowHeal();
                        }
                        break;
                }
            }
        }

        public static void ProcessMercenaryStartGuidingProjectileMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var idMercenary = binaryReader.ReadInt32();
            var mercenary = game.GetMercenary(idMercenary);

            var idProjectile = binaryReader.ReadInt32();
            var projectile = game.GetProjectile(idProjectile);
            
            if (mercenary != null)
            {
                if (projectile != null)
                {
                    mercenary.StartGuidingProjectile(projectile);

                    if (gameController.IsUserMercenary(idMercenary))
                    {
                        // Only the user's own guided projectile takes over the camera. Other
                        // players' guiding changes just the model.
                        var projectileView = gameView.GetEntityView(projectile);

                        if (projectileView != null)
                        {
                            gameController.StopObservingMercenary();
                            GameCamera.Instance.SetTarget(projectileView.transform, true);
                            var zoom = projectile.CmProjectile.GuidedZoom;
                            var angle = projectile.CmProjectile.GuidedAngle;
                            var fov = projectile.CmProjectile.GuidedFov;
                            // Each camera modifier from the projectile config is applied only when
                            // it is not approximately zero, so a zero entry keeps the current
                            // zoom, angle or field of view.
                            if (!Mathf.Approximately(zoom, 0))
                            {
                                GameCamera.Instance.Zoom(zoom, 0, 0);
                            }
                            if (!Mathf.Approximately(angle, 0))
                            {
                                GameCamera.Instance.SetAngleModifier(angle);
                            }
                            if (!Mathf.Approximately(fov, 0))
                            {
                                GameCamera.Instance.SetFovModifier(fov);
                            }
                        }
                    }
                }
            }
        }

        public static void ProcessMercenaryStopGuidingProjectileMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var idMercenary = binaryReader.ReadInt32();
            var mercenary = game.GetMercenary(idMercenary);

            if (mercenary != null)
            {
                mercenary.StopGuidingProjectile();

                if (gameController.IsUserMercenary(idMercenary))
                {
                    var mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);
                    
                    if (mercenaryView != null)
                    {
                        mercenaryView.CancelSpecial();
                    }
                    
                    // Clears the modifiers set when guiding started. The camera then returns to
                    // the user's mercenary if it is alive, or stops observing otherwise.
                    GameCamera.Instance.ClearZoomAngleAndFovModifiers();

                    if (mercenary.Alive)
                    {
                        gameController.StartObservingMercenary(idMercenary, false, 1);
                    }
                    else
                    {
                        gameController.StopObservingMercenary();
                    }
                }
            }
        }

		public static void ProcessMercenaryFlareStatusChangeMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var hasFlare = binaryReader.ReadBoolean();
            var mercenary = game.GetMercenary(id);
            
            if (mercenary != null)
            {
                // A repeated status is ignored, so re-sending the same flare state causes no UI or
                // input changes.
                if (hasFlare == mercenary.HasFlare)
                {
                    return;
                }

                mercenary.SetHasFlare(hasFlare);
                
                if (gameController.IsUserMercenary(mercenary))
                {
                    if (hasFlare)
                    {
                        gameUIView.ControlView.UpdateSpecialWeaponButtonViewState(
                            SpecialWeaponButtonViewState.Flare);
                        gameController.GameInputManager.EnableSpecialFire();
                        UIManager.DeactivateVignetteSpecial();
                    }
                    else
                    {
                        // Losing the flare brings back the charge rule: special fire is allowed
                        // only when the special weapon's energy is at least 1.0.
                        if (mercenary.SpecialWeapon.Energy >= 1.0f)
                        {
                            gameController.GameInputManager.EnableSpecialFire();
                        }
                        else
                        {
                            gameController.GameInputManager.DisableSpecialFire();
                        }
                    }
                }
            }
        }

        public static void ProcessMercenaryResetAutoAimMessage(BinaryReader binaryReader, 
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var fixTarget = binaryReader.ReadBoolean();
            var resetTime = binaryReader.ReadSingle();
            // This message carries no mercenary id and acts on the controller's auto-aim directly.
            gameController.ResetAutoaim(fixTarget, resetTime);
        }
        
        public static void ProcessMercenaryGroundedMessage(BinaryReader binaryReader,
            GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var grounded = binaryReader.ReadBoolean();
            var mercenary = game.GetMercenary(id);

            if (mercenary != null)
            {
                mercenary.Grounded = grounded;

                var mercenaryView = gameView.GetMercenaryView(id);
                if (mercenaryView != null)
                {
                    if (grounded)
                    {
                        mercenaryView.ShowGrounded();
                    }
                    else
                    {
                        mercenaryView.ShowNonGrounded();
                    }
                }

                if (gameController.IsUserMercenary(id))
                {
                    // Only the user's mercenary drives the HUD refresh and input. Being grounded
                    // allows firing and special fire, and being airborne blocks both.
                    gameUIView.Refresh(gameController.State);
                    if (grounded)
                    {
                        gameController.GameInputManager.EnableFire();
                        gameController.GameInputManager.EnableSpecialFire();

                        if (!AppUser.Instance.TutorialComplete)
                        {
                            // Until the tutorial is complete, this picks the weapon item nearest
                            // the mercenary by XZ distance, where a tie keeps the earlier item.
                            // That item becomes the target item, and a movement line is drawn to
                            // it. The item out handler hides the line when that item is removed.
                            var items = game.GetItems();

                            var distance = float.MaxValue;
                            Item target = null;
                            for (var i = 0; i < items.Length; i++)
                            {
                                var item = items[i];
                                if (item.ItemType == ItemType.Weapon)
                                {
                                    var itemDistance = Point.DistanceXZ(item.Collider.Position, mercenary.Collider.Position);
                                    if (itemDistance < distance)
                                    {
                                        target = item;
                                        distance = itemDistance;
                                    }
                                }
                            }

                            if (target != null)
                            {
                                gameController.SetTargetItem(target);
                                gameView.ShowMovementLine(mercenary, target);
                            }
                        }
                    }
                    else
                    {
                        gameController.GameInputManager.DisableFire();
                        gameController.GameInputManager.DisableSpecialFire();   
                    }
                }
            }
        }

        public static void ProcessMercenaryEquipWeaponMessage(BinaryReader binaryReader, GameController gameController,
            Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            // Wire order: id, resource tag (int), weapon config id (string), from-mine flag,
            // special flag.
            var weaponResourceTag = binaryReader.ReadInt32();
            var weaponId = binaryReader.ReadString();
            var isFromMine = binaryReader.ReadBoolean();
            var isSpecialWeapon = binaryReader.ReadBoolean();

            var mercenary = game.GetMercenary(id);
            
            if (mercenary != null)
            {
                var weapon = ConfigManager.ConfigModel.GetWeaponById(weaponId);
                mercenary.EquipWeapon(weapon, false, isFromMine, isSpecialWeapon, weaponResourceTag);

                // The HUD weapon slot changes only for the user's mercenary and only for normal
                // weapons, not special ones.
                if (gameController.IsUserMercenary(mercenary) && !isSpecialWeapon)
                {
                    gameUIView.ControlView.SetWeapon(weapon);
                }
            }
        }

        public static void ProcessMercenaryItemCountUpdateMessage(BinaryReader binaryReader, GameController gameController,
            Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            var id = binaryReader.ReadInt32();
            var itemType = (ItemType) binaryReader.ReadByte();
            var count = binaryReader.ReadInt32();

            var mercenary = game.GetMercenary(id);

            if (mercenary != null)
            {
                // Only battery and supply counts are stored. The count for any other item type is
                // read and dropped.
                switch (itemType)
                {
                    case ItemType.Battery:
                        mercenary.BatteryNumericalValue = count;
                        break;
                    
                    case ItemType.Supply:
                        mercenary.Supplies = count;
                        break;
                }
            }
        }

        public static void ProcessMercenaryDeploymentPositionMessage(BinaryReader binaryReader, GameController gameController,
            Senso.Model.Game game, GameView gameView, GameUIView gameUIView) 
        {
            var id = binaryReader.ReadInt32();
            var deploymentPosition = binaryReader.ReadPoint();
            var mercenary = GameController.Instance.Game.GetMercenary(id);

            // The deploy position is shown only for the user's own mercenary and only while the
            // deploy panel exists.
            if (mercenary != null && gameController.IsUserMercenary(mercenary) && gameUIView.MapDeployPanelView != null)
            {
                gameUIView.MapDeployPanelView.ShowDeployPosition(deploymentPosition);
            }
        }
    }
}
