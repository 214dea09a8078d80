/*
 * Drives the on-screen mercenary from its model state. InitMercenary builds the class model,
 * equips the primary and special weapons, creates the overhead HUD and subscribes to the
 * Mercenary's energy, weapon, ammo and respawn events; OnDestroy unsubscribes them. Each frame,
 * Update switches between run and idle from the movement, fades the damage tint, counts down the
 * aim window that LateUpdate uses to twist the spine, turns a shield bubble to its weapon's angle
 * and samples HUD visibility every fifth frame. Fire helpers, shots, deaths, vehicles and the game
 * end arrive through public calls, which share the Dead, InVehicle and FireHelperVisible flags to
 * decide what is drawn. Every HUD update goes through Hud, which catches exceptions and logs the
 * first one.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Graphics;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The view of a mercenary in the battle, built by GameView from Resources "Prefabs/Battle/MercenaryContainer".
    /// The container holds the class model (MercenaryViewUtils), the weapons in its hands (pooled WeaponViews held in
    /// WeaponEntries), the muzzle flashes, the aiming reticles (fire helper) of the user's mercenary, the parachute of
    /// the drop, the footsteps and the shield bubble; the overhead HUD (MercenaryStatusView) lives in the battle UI.
    /// The view follows its Mercenary's events (energy, weapons, ammunition, respawn) and the message processors tell
    /// it about shots, hits, heals, deaths, interactions, death bets and the end of the game.
    /// </summary>
    public class MercenaryView : EntityView
    {
        private const string MercenaryStatusPrefabPath = "Prefabs/BattleUI/Universal/MercenaryStatus";
        private const string DeathVfxId = "mercenary_death";
        private const string FlareLauncherWeaponId = "flare_launcher";
        /// <summary>
        /// Passed unchanged as the marker duration to MercenaryStatusView.ShowDeathBetMarker.
        /// </summary>
        private const uint DeathBetDuration = 30;
        /// <summary>
        /// Energy at or below this share of MaxEnergy counts as near death; with MaxEnergy 200, any
        /// energy of 50 or less qualifies.
        /// </summary>
        private const float NearDeathRatio = 0.25f;
        /// <summary>
        /// Seconds the red tint lasts. ApplyDamageFlash divides the remaining timer by this value,
        /// so with 0.1 left the tint is halfway between white and red.
        /// </summary>
        private const float DamageFlashDuration = 0.2f;
        /// <summary>
        /// Seconds the spine stays turned toward the last shot after PlayFireAnimation.
        /// </summary>
        private const float AimDuration = 0.5f;
        /// <summary>
        /// Squared displacement per frame, not per second. 0.0004 equals 0.02 units moved between
        /// two frames.
        /// </summary>
        private const float MovingSpeedSqr = 0.0004f;

        /// <summary>
        /// The tint at full flash strength; ApplyDamageFlash lerps from white toward it.
        /// </summary>
        private static readonly Color DamageFlashColor = new Color(1f, 0.35f, 0.35f, 1f);

        [SerializeField]
        private Transform modelContainer;

        [SerializeField]
        private MuzzleFlashContainerView muzzleFlashContainerView;

        [SerializeField]
        private ReticleContainerView reticleContainerView;

        [SerializeField]
        private StraightReticleView straightReticleView;

        [SerializeField]
        private AngleReticleSlicedView angleReticleView;

        [SerializeField]
        private MercenaryParachuteView parachuteView;

        [SerializeField]
        private FootstepController footstepController;

        [SerializeField]
        private GameObject shadow;

        [SerializeField]
        private ParticleSystem healParticles;

        [SerializeField]
        private ParticleSystem damageParticles;

        /// <summary>
        /// May be null; RefreshMercenaryStatusView then takes the mode from GameController instead.
        /// </summary>
        private Senso.Model.Game game;
        private GameObject model;
        private Animator animator;
        private Transform spine;
        /// <summary>
        /// Replaced in CreateModel by every renderer of the model, inactive children included.
        /// </summary>
        private Renderer[] modelRenderers = new Renderer[0];
        private MaterialPropertyBlock propertyBlock;

        /// <summary>
        /// One entry per hand locator of the held primary weapon; it is emptied and rebuilt
        /// whenever the primary changes.
        /// </summary>
        private readonly List<WeaponEntry> weaponEntries = new List<WeaponEntry>();
        /// <summary>
        /// The primary weapon config whose models are in weaponEntries. EquipWeapon compares
        /// against it so that re-equipping the same weapon is skipped.
        /// </summary>
        private CMWeapon heldWeapon;

        /// <summary>
        /// shieldView and shieldWeapon are set together by CreateVisualEffect and cleared together
        /// by RemoveShield.
        /// </summary>
        private ShieldView shieldView;
        private Weapon shieldWeapon;

        /// <summary>
        /// Whichever of the two reticle views is currently enabled, or null.
        /// </summary>
        private IReticleView activeReticle;
        /// <summary>
        /// The weapon config the active reticle was built for; when it differs, ShowFireHelper
        /// rebuilds the reticle.
        /// </summary>
        private CMWeapon fireHelperWeapon;
        /// <summary>
        /// Looked up from the config on the first flare aim, then reused.
        /// </summary>
        private CMWeapon flareLauncherWeapon;

        private float damageFlashTimer;
        private float aimTimer;
        private float aimAngle;
        private bool moving;
        private Vector3 lastPosition;
        /// <summary>
        /// Frames counted since the last camera-visibility check of the HUD.
        /// </summary>
        private int statusViewVisibilityCheckCounter;
        /// <summary>
        /// The last counts pushed to the HUD, so a non-forced RefreshItemCounters only sends
        /// changes; -1 until the first push.
        /// </summary>
        private int lastSupplies = -1;
        private int lastBatteryValue = -1;
        /// <summary>
        /// Each kind of failure is logged only the first time, so a broken HUD or reticle does not
        /// log every frame.
        /// </summary>
        private bool hudFailureLogged;
        private bool reticleFailureLogged;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public Mercenary Mercenary { get; private set; }

        public bool IsUserMercenaryView { get; private set; }

        public MercenaryStatusView MercenaryStatusView { get; private set; }

        public GameObject Model => model;

        public IList<WeaponEntry> WeaponEntries => weaponEntries;

        public bool Dead { get; private set; }

        public bool HasDeathBet { get; private set; }

        public byte DeathBetTeamIndex { get; private set; }

        public bool InVehicle { get; private set; }

        public VehicleView VehicleView { get; private set; }

        public GameResult GameResult { get; private set; } = GameResult.None;

        public bool FireHelperVisible { get; private set; }

        public FireHelperType FireHelperType { get; private set; }

        public float FireAngle { get; private set; }

        public bool Firing { get; private set; }

        public bool ShieldActive => shieldView != null;

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public void InitMercenary(Mercenary mercenary, Senso.Model.Game game)
        {
            this.game = game;
            Mercenary = mercenary;
            // Decided once here; later code uses this flag to gate ammo, item counters and the
            // shared reticle fire state.
            IsUserMercenaryView = GameController.Instance.IsUserMercenary(mercenary);

            Init(mercenary, null);

            // Switches both reticle views off before anything can aim.
            DisableFireHelpers();

            // The model must exist before EquipWeapon runs, because it hangs the weapon models on
            // the model's hand locators and returns early without a model.
            CreateModel();
            EquipWeapon(mercenary.Weapon, false);
            EquipWeapon(mercenary.SpecialWeapon, true);
            // The HUD is created after the weapons and filled by RefreshMercenaryStatusView at the
            // end, once the grounded state is shown.
            CreateMercenaryStatusView();

            // Each subscription is matched by an unsubscription in OnDestroy, so InitMercenary
            // must run only once per view; a second call would attach every handler twice.
            mercenary.EnergyUpdated += MercenaryOnEnergyUpdated;
            mercenary.WeaponChanged += MercenaryOnWeaponChanged;
            mercenary.AmmoAdded += MercenaryOnAmmoAdded;
            mercenary.SpecialAmmoAdded += MercenaryOnSpecialAmmoAdded;
            mercenary.Respawned += MercenaryOnRespawned;

            Dead = false;
            // Seeds the movement check, so the first Update does not read the spawn position as a
            // move.
            lastPosition = transform.position;

            if (mercenary.Grounded)
            {
                ShowGrounded();
            }
            else
            {
                ShowNonGrounded();
            }

            RefreshMercenaryStatusView();
        }

        public override void Show()
        {
            base.Show();

            // The model stays hidden for a dead mercenary, or for one in a vehicle, even when the
            // entity itself is shown.
            SetModelVisible(!Dead && !InVehicle);

            if (!Dead)
            {
                // The HUD returns only for a living mercenary; a dead one's HUD waits for
                // MercenaryOnRespawned.
                Hud(statusView => statusView.Show());
            }
        }

        public override void Hide()
        {
            base.Hide();

            SetModelVisible(false);

            Hud(statusView => statusView.Hide());

            // Drops any reticle as well, so none is left drawn around a hidden mercenary.
            HideFireHelper();
        }

        /// <summary>
        /// Shows the overhead HUD as the mercenary's team and the game mode want it, with up-to-date values.
        /// </summary>
        public void RefreshMercenaryStatusView()
        {
            if (MercenaryStatusView == null || Mercenary == null)
            {
                return;
            }

            // Prefers the mode of the game passed to InitMercenary; the controller's mode is used
            // when there is none.
            GameMode gameMode = game != null ? game.Mode : GameController.Instance.GameMode;
            bool showAsSecondaryTeam = ShowAsSecondaryTeam;

            Hud(statusView =>
            {
                statusView.UpdateVisiblity(
                    true,
                    IsUserMercenaryView,
                    gameMode == GameMode.Supply,
                    gameMode == GameMode.Survival,
                    true,
                    showAsSecondaryTeam);

                statusView.UpdateMercenaryHealth(Mercenary.Energy, Mercenary.MaxEnergy);
                statusView.UpdateMercenaryArmor(Mercenary.Armor, Mercenary.MaxArmor);
            });

            // Forced, so the counters are pushed even when they match the last values sent.
            RefreshItemCounters(true);
            RefreshAmmo();
        }

        public void ShowEnergyUpdateView(int damage, bool ignoreShields = false, bool stun = false, bool preciseHit = false)
        {
            // A MaxEnergy of 0 never counts as near death. Otherwise, 25 of 100 energy is near
            // death and 26 is not.
            bool nearDeath = Mercenary.MaxEnergy > 0f && Mercenary.Energy <= Mercenary.MaxEnergy * NearDeathRatio;
            // Armor marks the hit only when shields were not bypassed and some armor remains.
            bool armor = !ignoreShields && Mercenary.Armor > 0f;

            // Stunning and precise hits stand out as critical ones
            GameView.Instance.ShowEnergyUpdateView(this, damage, nearDeath, preciseHit || stun, armor);
        }

        public void ShowDamage()
        {
            // Restarts the tint at full strength; Update counts the timer down and re-applies the
            // tint each frame until it reaches white.
            damageFlashTimer = DamageFlashDuration;

            if (damageParticles != null)
            {
                damageParticles.Play(true);
            }

            ApplyDamageFlash();
        }

        public void ShowHeal()
        {
            if (healParticles != null)
            {
                healParticles.Play(true);
            }
        }

        public void ProcessDead()
        {
            // Repeated death reports are ignored, so the death effect and the hiding happen only
            // once until MercenaryOnRespawned clears Dead.
            if (Dead)
            {
                return;
            }

            Dead = true;
            // Clears Firing, so a dead mercenary does not stay marked as shooting.
            Firing = false;

            PlayDeathVfx();

            HideFireHelper();
            RemoveShield();
            SetModelVisible(false);

            if (parachuteView != null)
            {
                parachuteView.Hide();
            }

            Hud(statusView =>
            {
                statusView.HideInteraction();
                statusView.Hide();
            });
        }

        public void ProcessGameEnd(GameResult gameResult)
        {
            GameResult = gameResult;

            HideFireHelper();

            // Any other result leaves the animator untouched; GameResult is still recorded above.
            switch (gameResult)
            {
                case GameResult.Win:
                    SetAnimatorTrigger(AnimatorParameters.Victory);
                    break;
                case GameResult.Lose:
                    SetAnimatorTrigger(AnimatorParameters.Defeat);
                    break;
            }
        }

        public void ShowInteraction(float duration)
        {
            Hud(statusView => statusView.ShowInteraction(duration));
        }

        public void HideInteraction()
        {
            Hud(statusView => statusView.HideInteraction());
        }

        public void ShowGrounded()
        {
            if (parachuteView != null)
            {
                parachuteView.Hide();
            }

            if (shadow != null)
            {
                // The shadow appears only for a living mercenary outside a vehicle.
                shadow.SetActive(!Dead && !InVehicle);
            }

            SetAnimatorTrigger(AnimatorParameters.Grounded);
        }

        public void ShowNonGrounded()
        {
            // MercenaryParachuteView.Show returns early while the parachute is already open, so
            // repeated calls do not restart its opening.
            if (parachuteView != null && !Dead)
            {
                parachuteView.Show();
            }
        }

        /// <summary>
        /// Shows the aiming reticle of the weapon that will fire (user's mercenary), pointing at firePosition.
        /// </summary>
        public void ShowFireHelper(Vector3 firePosition, FireHelperType fireHelperType)
        {
            if (Dead)
            {
                return;
            }

            // Null when the mercenary has no special weapon or the flare launcher is missing from
            // the config; in that case any shown reticle is removed.
            CMWeapon cmWeapon = GetFireHelperWeapon(fireHelperType);
            if (cmWeapon == null)
            {
                HideFireHelper();
                return;
            }

            Vector3 delta = firePosition - transform.position;
            // Atan2 of x over z gives degrees clockwise from +Z on the ground plane, matching a
            // Unity yaw. A target along +X gives 90, and one along -Z gives 180.
            float angle = Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg;
            // Height is ignored. This ground distance only sizes a reticle for a weapon with no
            // range of its own.
            float distance = new Vector2(delta.x, delta.z).magnitude;

            // The reticle is rebuilt only when it first appears, the helper type changes or the
            // weapon changes. Otherwise only the angle below is updated.
            if (!FireHelperVisible || FireHelperType != fireHelperType || fireHelperWeapon != cmWeapon)
            {
                if (activeReticle != null)
                {
                    activeReticle.Disable();
                }

                // May return the view that was just disabled; Reset and Enable below then bring it
                // back with the new parameters.
                activeReticle = SetUpReticle(cmWeapon, distance);
                if (activeReticle != null)
                {
                    try
                    {
                        activeReticle.Reset();
                        activeReticle.Enable();
                    }
                    catch (Exception exception)
                    {
                        // The reticle is cosmetic: one that cannot be drawn (its material missing) must not stop the aim
                        activeReticle.Disable();
                        activeReticle = null;

                        if (!reticleFailureLogged)
                        {
                            reticleFailureLogged = true;
                            Debug.LogError($"[MercenaryView.ShowFireHelper] reticle of {Mercenary} failed: {exception}");
                        }
                    }
                }

                // Recorded even when no reticle could be built, so later calls with the same
                // weapon skip the rebuild and only update the angle.
                fireHelperWeapon = cmWeapon;
                FireHelperType = fireHelperType;
                FireHelperVisible = true;
            }

            // Updated on every call, including while the reticle persists, so FireAngle always
            // follows the latest aim.
            FireAngle = angle;

            if (reticleContainerView != null)
            {
                reticleContainerView.Enable();
                reticleContainerView.SetAngle(angle);
            }

            if (muzzleFlashContainerView != null)
            {
                muzzleFlashContainerView.SetAngle(angle);
            }

            // The flare is always shown as ready. Primary and special fire ask the mercenary
            // whether that weapon can fire now, and the reticle shows Aiming or Disabled
            // accordingly.
            bool canFire = fireHelperType == FireHelperType.Flare || Mercenary.CanFireWeapon(fireHelperType == FireHelperType.Special);
            ReticleUtils.SetFireState(canFire ? ReticleState.Aiming : ReticleState.Disabled);
        }

        public void HideFireHelper()
        {
            // Repeated hides return here without touching the reticle views or the fire state.
            if (!FireHelperVisible)
            {
                return;
            }

            FireHelperVisible = false;
            // Cleared so the next ShowFireHelper counts as a first appearance and rebuilds the
            // reticle.
            fireHelperWeapon = null;

            if (activeReticle != null)
            {
                activeReticle.Disable();
                activeReticle = null;
            }

            if (reticleContainerView != null)
            {
                reticleContainerView.Disable();
            }

            // The fire state is set through a static call, so only the user's own mercenary resets
            // it.
            if (IsUserMercenaryView)
            {
                ReticleUtils.SetFireState(ReticleState.Disabled);
            }
        }

        /// <summary>
        /// The special fire was called off (the guided projectile ended): its reticle goes.
        /// </summary>
        public void CancelSpecial()
        {
            // Covers both the Special and the Flare helpers; a primary-weapon reticle stays.
            if (FireHelperVisible && FireHelperType != FireHelperType.Default)
            {
                HideFireHelper();
            }
        }

        /// <summary>
        /// A shot: the mercenary turns its upper body to the shot, plays its shooting animation and its muzzle flash.
        /// </summary>
        public void PlayFireAnimation(float angle, bool special)
        {
            FireAngle = angle;
            aimAngle = angle;
            // Opens the aim window: for AimDuration seconds, LateUpdate turns the spine to
            // aimAngle.
            aimTimer = AimDuration;

            // The animator trigger fires even when dead or hidden, if the animator is active; only
            // the muzzle flash below is skipped then.
            SetAnimatorTrigger(special ? AnimatorParameters.ShootSpecial : AnimatorParameters.Shoot);

            if (muzzleFlashContainerView != null && !Dead && !Hidden)
            {
                muzzleFlashContainerView.SetAngle(angle);
                muzzleFlashContainerView.Fire(special);
            }

            if (IsUserMercenaryView)
            {
                ReticleUtils.SetFireState(ReticleState.Firing);
                // Refreshed after each shot, so the HUD ammo count follows the shot.
                RefreshAmmo();
            }
        }

        public void FiringStarted()
        {
            Firing = true;

            // The reticle shows Firing only if it is on screen for the user's own mercenary.
            if (IsUserMercenaryView && FireHelperVisible)
            {
                ReticleUtils.SetFireState(ReticleState.Firing);
            }
        }

        /// <summary>
        /// The weapon started firing: a shield weapon raises its bubble around the mercenary.
        /// </summary>
        public void CreateVisualEffect(Weapon weapon)
        {
            if (weapon == null || weapon.CmWeapon == null || !weapon.CmWeapon.Shield)
            {
                return;
            }

            // Only one bubble exists at a time: any earlier one is removed before a new one is
            // taken from the pool named by the weapon's prefab id.
            RemoveShield();

            PoolManager shieldPool = PoolingManager.GetPoolManager(weapon.CmWeapon.PrefabId);
            ShieldView shield = shieldPool?.Get() as ShieldView;
            if (shield == null)
            {
                Debug.LogWarning($"[MercenaryView.CreateVisualEffect] missing shield {weapon.CmWeapon.PrefabId}");
                return;
            }

            // Keeps the shield's local transform, so it sits relative to the mercenary and moves
            // with it.
            shield.transform.SetParent(transform, false);
            shield.Init(weapon, shieldPool, GetShieldRotation(weapon));
            shield.Show();

            shieldView = shield;
            // Remembered so that Update can turn the bubble and RemoveVisualEffect can match the
            // same weapon.
            shieldWeapon = weapon;
        }

        public void RemoveVisualEffect(Weapon weapon)
        {
            // Any weapon stopping clears Firing, but only the weapon that raised the bubble
            // removes it.
            Firing = false;

            if (weapon != null && weapon == shieldWeapon)
            {
                RemoveShield();
            }
        }

        public void ImpactShield()
        {
            if (shieldView != null)
            {
                shieldView.ImpactShield();
            }
        }

        public void ShowDeathBetMarker(string userName, byte teamIndex)
        {
            HasDeathBet = true;
            // The team index is kept on the view for callers to read; the HUD marker itself only
            // receives the name and the duration.
            DeathBetTeamIndex = teamIndex;

            Hud(statusView => statusView.ShowDeathBetMarker(userName, DeathBetDuration));
        }

        public void HideDeathBetMarker()
        {
            HasDeathBet = false;

            Hud(statusView => statusView.HideDeathBetMarker());
        }

        public void EnterVehicle(VehicleView vehicleView, bool enteringUser, Point enterPoint)
        {
            InVehicle = true;
            VehicleView = vehicleView;

            // Inside a vehicle the mercenary has no reticle, model or shadow of its own.
            HideFireHelper();
            SetModelVisible(false);

            if (shadow != null)
            {
                shadow.SetActive(false);
            }
        }

        public void ExitVehicle()
        {
            InVehicle = false;
            VehicleView = null;

            // The model returns only for a living mercenary whose entity is not hidden.
            SetModelVisible(!Dead && !Hidden);

            if (shadow != null)
            {
                // Overrides the shadow that SetModelVisible just set: it shows only for a living,
                // grounded mercenary.
                shadow.SetActive(!Dead && Mercenary.Grounded);
            }
        }

        // Unity events ////////////////////////////////////////////////////////////////////////////////////////////////

        protected override void Update()
        {
            base.Update();

            // Nothing below runs until InitMercenary has set the mercenary.
            if (Mercenary == null)
            {
                return;
            }

            UpdateLocomotion();

            if (damageFlashTimer > 0f)
            {
                damageFlashTimer -= Time.deltaTime;
                // Applied on every frame of the countdown, so the tint fades from red to white,
                // ending when the timer passes 0.
                ApplyDamageFlash();
            }

            if (aimTimer > 0f)
            {
                aimTimer -= Time.deltaTime;
            }

            // Turns the bubble each frame to the shield weapon's current fire angle.
            if (shieldView != null && shieldWeapon != null)
            {
                shieldView.UpdateShield(GetShieldRotation(shieldWeapon));
            }

            UpdateStatusViewVisibility();
        }

        private void LateUpdate()
        {
            // Turn the upper body to the last shot while aiming (the legs keep the move direction)
            if (spine == null || aimTimer <= 0f)
            {
                return;
            }

            // LateUpdate runs after the Animator writes the pose, so this rotation is not
            // overwritten in the same frame. The spine's world yaw is the shot angle plus 90
            // degrees.
            spine.rotation = Quaternion.Euler(0f, aimAngle + 90f, 0f);
        }

        protected override void EntityOnUpdated(Entity entity)
        {
            base.EntityOnUpdated(entity);

            if (IsUserMercenaryView)
            {
                // Only the user's own HUD gets item counters; comparing against the last values
                // pushed avoids resending unchanged counts.
                RefreshItemCounters(false);
            }
        }

        protected override void OnDestroy()
        {
            // Removes the handlers that InitMercenary added, so the Mercenary does not keep
            // calling into a destroyed view.
            if (Mercenary != null)
            {
                Mercenary.EnergyUpdated -= MercenaryOnEnergyUpdated;
                Mercenary.WeaponChanged -= MercenaryOnWeaponChanged;
                Mercenary.AmmoAdded -= MercenaryOnAmmoAdded;
                Mercenary.SpecialAmmoAdded -= MercenaryOnSpecialAmmoAdded;
                Mercenary.Respawned -= MercenaryOnRespawned;
            }

            // The held weapons, the muzzle flashes and the shield are children of this view and go with it
            weaponEntries.Clear();
            heldWeapon = null;
            shieldView = null;
            shieldWeapon = null;

            if (MercenaryStatusView != null)
            {
                // The HUD sits under the battle UI rather than under this view, so it must be
                // destroyed here explicitly.
                MercenaryStatusView.SafeDestroy();
                MercenaryStatusView = null;
            }

            base.OnDestroy();
        }

        // Mercenary events ////////////////////////////////////////////////////////////////////////////////////////////

        private void MercenaryOnEnergyUpdated(Mercenary mercenary, float energy)
        {
            // Health and armor are both read straight from the mercenary rather than from the
            // event's energy value.
            Hud(statusView =>
            {
                statusView.UpdateMercenaryHealth(mercenary.Energy, mercenary.MaxEnergy);
                statusView.UpdateMercenaryArmor(mercenary.Armor, mercenary.MaxArmor);
            });
        }

        private void MercenaryOnWeaponChanged(Mercenary mercenary, Weapon oldWeapon, Weapon weapon, bool special, bool fromReserve, bool toReserve)
        {
            // Every weapon change re-equips; for a special, EquipWeapon only swaps the muzzle
            // flash and leaves the hand models alone.
            EquipWeapon(weapon, special);

            // Only a primary change on the user's own mercenary updates the HUD weapon and ammo.
            if (!special && IsUserMercenaryView && weapon != null)
            {
                Hud(statusView => statusView.OnWeaponChange(weapon.CmWeapon));
                RefreshAmmo();
            }
        }

        private void MercenaryOnAmmoAdded(Mercenary mercenary, int ammoAmount, int calibre)
        {
            // Ammo pickups are shown only on the user's own HUD.
            if (!IsUserMercenaryView)
            {
                return;
            }

            Hud(statusView => statusView.OnAmmoAdded(ammoAmount, calibre));
            RefreshAmmo();
        }

        private void MercenaryOnSpecialAmmoAdded(Mercenary mercenary, float ammoAmount)
        {
            if (IsUserMercenaryView)
            {
                Hud(statusView => statusView.OnSpecialAmmo(ammoAmount));
            }
        }

        private void MercenaryOnRespawned(Mercenary mercenary)
        {
            // Dead and GameResult are reset first, because Show, ShowNonGrounded and ShowGrounded
            // below all check Dead.
            Dead = false;
            GameResult = GameResult.None;
            if (IsUserMercenaryView)
            {
                // The camera left for the killer; it comes back as at the start
                GameController.Instance.StartObservingMercenary(mercenary.Id, true);
            }

            ForceUpdate(true);

            // A hidden view stays hidden through the respawn; only the grounded state and the HUD
            // values are refreshed.
            if (!Hidden)
            {
                Show();
            }

            if (mercenary.Grounded)
            {
                ShowGrounded();
            }
            else
            {
                ShowNonGrounded();
            }

            RefreshMercenaryStatusView();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private bool ShowAsSecondaryTeam
        {
            get
            {
                var showAsSecondary = false;
                // A player sees every team other than their own as secondary. In any other user
                // mode, Supply colours team 1 as secondary, Survival colours every mercenary as
                // secondary, and other modes colour none.
                if (GameController.Instance.GameUserMode == GameUserMode.Player)
                {
                    showAsSecondary = !GameController.Instance.IsUserMercenaryTeam(Mercenary.TeamIndex);
                }
                else
                {
                    switch (GameController.Instance.GameMode)
                    {
                        case GameMode.Supply:
                            showAsSecondary = Mercenary.TeamIndex == 1;
                            break;
                        case GameMode.Survival:
                            showAsSecondary = true;
                            break;
                    }
                }

                return showAsSecondary;
            }
        }

        private void CreateModel()
        {
            Transform container = modelContainer != null ? modelContainer : transform;
            CMClass cmClass = Mercenary.CmClass;
            // The special animator variant comes from the class's special weapon; it is 0 when
            // there is no class or no special weapon.
            int specialAnimatorType = cmClass != null && cmClass.HasSpecialWeapon ? cmClass.SpecialWeapon.SpecialAnimatorType : 0;
            // Without a class config, the mercenary's name is used as the prefab id.
            string prefabId = cmClass != null ? cmClass.PrefabId : Mercenary.Name;

            model = MercenaryViewUtils.CreateGameAsset(prefabId, container, specialAnimatorType);
            // Resets the scale after creation, so the model appears at the container's scale.
            model.transform.localScale = Vector3.one;

            animator = model.GetComponent<Animator>();
            // GetBoneTransform finds a spine only on a humanoid rig; when it is null, the aim
            // twist in LateUpdate is off.
            spine = animator != null ? animator.GetBoneTransform(HumanBodyBones.Spine) : null;
            // Inactive children are included, so parts that are shown later are also tinted by the
            // damage flash.
            modelRenderers = model.GetComponentsInChildren<Renderer>(true);
            propertyBlock = new MaterialPropertyBlock();
        }

        private void CreateMercenaryStatusView()
        {
            // Without a GameUIView, the HUD is created with no parent.
            Transform parent = GameUIView.Instance != null ? GameUIView.Instance.MercenaryStatusContainerRectTransform : null;

            MercenaryStatusView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryStatusView>(
                MercenaryStatusPrefabPath, $"MercenaryStatus_{Mercenary}", parent, false, true);
            // When the HUD prefab cannot be created, the view runs without a HUD, and every Hud
            // call becomes a no-op.
            if (MercenaryStatusView == null)
            {
                return;
            }

            Hud(statusView =>
            {
                statusView.Init(statusView.gameObject.name, null, this);
                statusView.SetUserNameText(Mercenary.Name);
            });
        }

        /// <summary>
        /// A primary weapon is held in the hands (a pooled model per hand) and has its muzzle flash; a special weapon
        /// only has its muzzle flash.
        /// </summary>
        private void EquipWeapon(Weapon weapon, bool special)
        {
            CMWeapon cmWeapon = weapon?.CmWeapon;

            if (muzzleFlashContainerView != null)
            {
                // This slot's flash is always removed first, then added again only if the weapon
                // names a flash prefab that has a pool.
                muzzleFlashContainerView.RemoveFlash(special);

                if (cmWeapon != null && !string.IsNullOrEmpty(cmWeapon.MuzzleFlashPrefabId) &&
                    PoolingManager.GetPoolManager(cmWeapon.MuzzleFlashPrefabId) != null)
                {
                    muzzleFlashContainerView.AddFlash(cmWeapon.MuzzleFlashPrefabId, special, GetOffset(cmWeapon));
                }
            }

            // Special weapons stop here, and so does the primary already held, which leaves its
            // pooled models in place.
            if (special || cmWeapon == heldWeapon)
            {
                return;
            }

            // The old hand models go back to their pool first. heldWeapon is set even when nothing
            // ends up shown, so a repeat call with the same weapon does nothing.
            ReturnWeapons();
            heldWeapon = cmWeapon;

            // A weapon with no prefab, one marked hidden, or a view with no model leaves the hands
            // empty.
            if (cmWeapon == null || string.IsNullOrEmpty(cmWeapon.PrefabId) || cmWeapon.Hidden || model == null)
            {
                return;
            }

            PoolManager weaponPool = PoolingManager.GetPoolManager(cmWeapon.PrefabId);
            if (weaponPool == null)
            {
                Debug.LogWarning($"[MercenaryView.EquipWeapon] missing weapon pool {cmWeapon.PrefabId}");
                return;
            }

            List<Transform> locators = MercenaryViewUtils.GetWeaponLocators(cmWeapon, model.transform);
            // One pooled model per hand locator; i == 0 marks the entry of the first locator.
            for (int i = 0; i < locators.Count; i++)
            {
                WeaponView weaponView = weaponPool.Get() as WeaponView;
                if (weaponView == null)
                {
                    // An item from the pool that is not a WeaponView is skipped, so a locator can
                    // end up empty.
                    continue;
                }

                weaponView.transform.SetParent(locators[i], false);
                weaponView.transform.localPosition = Vector3.zero;
                weaponView.transform.localRotation = Quaternion.identity;
                weaponView.transform.localScale = Vector3.one;
                // The renderers follow the model's current visibility, so a weapon equipped while
                // the model is hidden stays invisible.
                weaponView.SetRenderersEnabled(model.activeSelf);

                weaponEntries.Add(new WeaponEntry(weaponView, weaponPool, locators[i], i == 0, locators[i].name));
            }
        }

        private void ReturnWeapons()
        {
            for (int i = 0; i < weaponEntries.Count; i++)
            {
                if (weaponEntries[i].Weapon != null)
                {
                    weaponEntries[i].Return();
                }
            }

            weaponEntries.Clear();
            // Clearing heldWeapon means the next EquipWeapon with any weapon, even the previous
            // one, builds the hand models again.
            heldWeapon = null;
        }

        private void RemoveShield()
        {
            if (shieldView != null)
            {
                shieldView.DestroyShield();
            }

            // Both fields are cleared even when there was no bubble, keeping the pair consistent.
            shieldView = null;
            shieldWeapon = null;
        }

        private Quaternion GetShieldRotation(Weapon weapon)
        {
            // The weapon's fire angle is negated and passed through the controller's mirroring
            // before it becomes the bubble's yaw.
            float angle = GameController.Instance.ProcessMirrorAngle(-weapon.FireAngle);
            return Quaternion.Euler(0f, angle, 0f);
        }

        private CMWeapon GetFireHelperWeapon(FireHelperType fireHelperType)
        {
            switch (fireHelperType)
            {
                case FireHelperType.Special:
                    return Mercenary.SpecialWeapon?.CmWeapon;
                case FireHelperType.Flare:
                    if (flareLauncherWeapon == null)
                    {
                        // Kept after the first successful lookup; while the config lacks the
                        // weapon, the lookup repeats on each flare aim.
                        flareLauncherWeapon = ConfigManager.ConfigModel.GetWeaponById(FlareLauncherWeaponId);
                    }

                    return flareLauncherWeapon;
                default:
                    return Mercenary.Weapon?.CmWeapon;
            }
        }

        /// <summary>
        /// A weapon with a spread shows the sliced angle reticle, the others the straight one; the range is the
        /// projectile's (or the weapon's reach, or the aimed distance for a weapon without either).
        /// </summary>
        private IReticleView SetUpReticle(CMWeapon cmWeapon, float distance)
        {
            // Range falls back in order: a positive projectile range, else a positive MaxRadius,
            // else the aimed distance but at least 1. A weapon with no projectile, a MaxRadius of
            // 0 and a target 0.4 away gets a range of 1.
            float range = cmWeapon.HasProjectile && cmWeapon.Projectile.Range > 0f
                ? cmWeapon.Projectile.Range
                : cmWeapon.MaxRadius > 0f ? cmWeapon.MaxRadius : Mathf.Max(distance, 1f);
            float[] offset = GetOffset(cmWeapon);

            // A spread weapon falls back to the straight reticle when no angle reticle view is
            // assigned.
            if (cmWeapon.Angle > 0f && angleReticleView != null)
            {
                angleReticleView.SetParams(cmWeapon.Angle, range, offset);
                return angleReticleView;
            }

            if (straightReticleView != null)
            {
                straightReticleView.SetParams(range, offset);
                return straightReticleView;
            }

            return null;
        }

        private static float[] GetOffset(CMWeapon cmWeapon)
        {
            // Returned as it is when it has three or more values. Shorter arrays are copied into a
            // zero-padded array of three, so [0.5] becomes [0.5, 0, 0] and null becomes [0, 0, 0].
            float[] offset = cmWeapon.ProjectileOffset;
            if (offset != null && offset.Length >= 3)
            {
                return offset;
            }

            var fullOffset = new float[3];
            if (offset != null)
            {
                for (int i = 0; i < offset.Length; i++)
                {
                    fullOffset[i] = offset[i];
                }
            }

            return fullOffset;
        }

        private void DisableFireHelpers()
        {
            // The reticles draw nothing until the user aims
            if (straightReticleView != null)
            {
                // Both the component and its object are switched off, so neither reticle draws or
                // updates until one is enabled.
                straightReticleView.enabled = false;
                straightReticleView.gameObject.SetActive(false);
            }

            if (angleReticleView != null)
            {
                angleReticleView.enabled = false;
                angleReticleView.gameObject.SetActive(false);
            }

            if (reticleContainerView != null)
            {
                reticleContainerView.Disable();
            }

            activeReticle = null;
            // Makes the first ShowFireHelper call build a reticle.
            FireHelperVisible = false;
        }

        private void SetModelVisible(bool visible)
        {
            // The model is toggled only when its state differs.
            if (model != null && model.activeSelf != visible)
            {
                model.SetActive(visible);
            }

            for (int i = 0; i < weaponEntries.Count; i++)
            {
                if (weaponEntries[i].Weapon != null)
                {
                    // The pooled weapon models hang on the model's bones, but their renderers are
                    // switched as well, to match the model's visibility.
                    weaponEntries[i].Weapon.SetRenderersEnabled(visible);
                }
            }

            // A hidden model also hides the shadow; a visible one shows the shadow only when the
            // mercenary is grounded.
            if (shadow != null && !visible)
            {
                shadow.SetActive(false);
            }
            else if (shadow != null && Mercenary != null)
            {
                shadow.SetActive(Mercenary.Grounded);
            }
        }

        private void ApplyDamageFlash()
        {
            // The remaining time over the duration gives the tint weight: 0.2 left gives the full
            // red tint, and 0 left gives white.
            float flash = Mathf.Clamp01(damageFlashTimer / DamageFlashDuration);
            // A MaterialPropertyBlock sets the colour per renderer without creating material
            // instances.
            propertyBlock.SetColor(ShaderProperties.Color, Color.Lerp(Color.white, DamageFlashColor, flash));

            for (int i = 0; i < modelRenderers.Length; i++)
            {
                if (modelRenderers[i] != null)
                {
                    modelRenderers[i].SetPropertyBlock(propertyBlock);
                }
            }
        }

        private void UpdateLocomotion()
        {
            Vector3 position = transform.position;
            // Compares the displacement since the last frame: 0.03 units in a frame (0.0009
            // squared) counts as moving, while 0.01 units (0.0001) does not.
            bool nowMoving = (position - lastPosition).sqrMagnitude > MovingSpeedSqr;
            lastPosition = position;

            // The animator state changes only on a transition, so a running clip is not restarted
            // every frame.
            if (nowMoving != moving)
            {
                moving = nowMoving;
                if (animator != null && animator.isActiveAndEnabled)
                {
                    animator.Play(moving ? "run" : "idle");
                }
            }

            // Footsteps play only for a living, grounded mercenary that is visible and outside a
            // vehicle; the water check is passed to the footstep controller.
            if (footstepController != null && Mercenary.Alive && Mercenary.Grounded && !Dead && !Hidden && !InVehicle)
            {
                footstepController.UpdateSteps(Mercenary.IsInWater());
            }
        }

        private void UpdateStatusViewVisibility()
        {
            // A HUD that is hidden, or whose mercenary is dead, is left to its own Show and Hide
            // calls.
            if (MercenaryStatusView == null || MercenaryStatusView.Hidden || Dead)
            {
                return;
            }

            statusViewVisibilityCheckCounter++;
            // The camera test runs only on every fifth frame that reaches this point.
            if (statusViewVisibilityCheckCounter < 5)
            {
                return;
            }

            statusViewVisibilityCheckCounter = 0;

            bool visible = GameCamera.IsWorldPositionVisible(transform.position);
            // Switches the HUD object only on a change, so it turns off while its mercenary is off
            // screen.
            if (visible != MercenaryStatusView.gameObject.activeSelf)
            {
                MercenaryStatusView.gameObject.SetActive(visible);
            }
        }

        private void RefreshItemCounters(bool force)
        {
            if (MercenaryStatusView == null)
            {
                return;
            }

            // Each counter is pushed when forced or when it differs from the last value sent.
            if (force || Mercenary.Supplies != lastSupplies)
            {
                lastSupplies = Mercenary.Supplies;
                Hud(statusView => statusView.UpdateSupplyItemCounter(lastSupplies));
            }

            if (force || Mercenary.BatteryNumericalValue != lastBatteryValue)
            {
                lastBatteryValue = Mercenary.BatteryNumericalValue;
                Hud(statusView => statusView.UpdateBatteryItemCounter(lastBatteryValue));
            }
        }

        private void RefreshAmmo()
        {
            if (!IsUserMercenaryView || MercenaryStatusView == null)
            {
                return;
            }

            CMWeapon cmWeapon = Mercenary.Weapon?.CmWeapon;
            // With no weapon, or a weapon without a calibre, the ammo display is hidden.
            if (cmWeapon == null || cmWeapon.Calibre == (int)WeaponCalibre.None)
            {
                Hud(statusView => statusView.HideAmmo());
                return;
            }

            // Shows the mercenary's ammo of the held weapon's calibre.
            Hud(statusView => statusView.UpdateCurrentWeaponAmmo(Mercenary.GetAmmo(cmWeapon.Calibre), cmWeapon.Calibre));
        }

        /// <summary>
        /// Runs an update of the overhead HUD. The HUD is cosmetic: a failure in it (a HUD prefab missing a part) is
        /// logged once and must not stop the battle view.
        /// </summary>
        private void Hud(Action<MercenaryStatusView> call)
        {
            // Without a HUD, every call is a no-op.
            if (MercenaryStatusView == null)
            {
                return;
            }

            try
            {
                call(MercenaryStatusView);
            }
            catch (Exception exception)
            {
                if (!hudFailureLogged)
                {
                    hudFailureLogged = true;
                    Debug.LogError($"[MercenaryView.Hud] overhead HUD of {Mercenary} failed: {exception}");
                }
            }
        }

        private void PlayDeathVfx()
        {
            PoolManager deathPool = PoolingManager.GetPoolManager(DeathVfxId);
            // A missing pool, or an item that is not a ParticleView, plays no effect.
            ParticleView deathParticles = deathPool?.Get() as ParticleView;
            if (deathParticles == null)
            {
                return;
            }

            // Placed at the mercenary's position before Init receives the pool.
            deathParticles.transform.position = transform.position;
            deathParticles.Init(deathPool, true);
        }

        private void SetAnimatorTrigger(int parameterId)
        {
            // Triggers are skipped when there is no animator or it is inactive or disabled, for
            // example while the model is hidden.
            if (animator != null && animator.isActiveAndEnabled)
            {
                animator.SetTrigger(parameterId);
            }
        }
    }
}
