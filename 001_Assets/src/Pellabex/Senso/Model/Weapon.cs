/*
 * Runs a weapon entity's firing cycle. StartFiring arms tick counters from the CMWeapon config and
 * raises StartedFiring. Each UpdateFire call releases the shots that are due as flat angle and
 * range pairs spread over a fan. Update counts the timers down and retires the weapon once its
 * duration and shots are spent, and StopFiring raises StoppedFiring only on a real transition.
 * Energy is a fraction from 0 to 1 that DrainEnergy lowers and RecoverEnergy refills after the
 * reload ticks. Ammo comes from the owning Mercenary unless the weapon is special or has calibre
 * 0. Homing weapons keep or reacquire a target and steer toward it.
 */
using System;
using System.Collections.Generic;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
    public class Weapon : Entity
    {
        public CMWeapon CmWeapon;
        public Mercenary Mercenary;
        /// <summary>
        /// Fraction of charge; DrainEnergy clamps it at 0 and RecoverEnergy at 1, while
        /// UpdateEnergy sets it unclamped.
        /// </summary>
        public float Energy;
        public float EnergyRecovery;

        public Entity Target;
        public float FireAngle;
        public float FireRange;
        public float Health;

        /// <summary>
        /// Ticks left before the next shot of the current burst may leave.
        /// </summary>
        private int fireCounter;
        /// <summary>
        /// Number of shots of the current burst already processed; UpdateFire stops at
        /// CmWeapon.Projectiles.
        /// </summary>
        private int fireIndex;
        private bool firing;
        /// <summary>
        /// firstAngle and angleStep lay out the fan. With Angle 30 and 4 projectiles, first is -15
        /// and the step is 10, giving offsets -15, -5, 5, 15 from FireAngle.
        /// </summary>
        private float firstAngle;
        private float angleStep;
        /// <summary>
        /// Ticks after StartFiring during which RecoverEnergy refills nothing.
        /// </summary>
        private int reloadCounter;
        /// <summary>
        /// Cooldown ticks after StartFiring; CanFire refuses and IsCoolingdown reports true while
        /// it is positive.
        /// </summary>
        private int firingCounter;
        /// <summary>
        /// Lifetime in ticks; once it reaches 0 and all shots are out, Update stops firing and
        /// kills non-wielded weapons.
        /// </summary>
        private int durationCounter;
        private float currentLinearSpeed;
        private bool isSpecial;
        private int meleeInterval;
        private int meleeIntervalCounter;

        public delegate void StoppedFiringEventHandler(Weapon weapon);
        public event StoppedFiringEventHandler StoppedFiring = null;

        public delegate void StartedFiringEventHandler(Weapon weapon, float angle);
        public event StartedFiringEventHandler StartedFiring = null;

        /// <summary>
        /// Set by UpdateFire only on the call that releases the burst's last shot, and cleared at
        /// the start of every call.
        /// </summary>
        public bool FinishedFiring = false;

        public Weapon(Game game, int id, CMWeapon cmWeapon, Mercenary mercenary, bool isSpecial) : base(game, id, EntityType.Weapon)
        {
            this.isSpecial = isSpecial;
            CmWeapon = cmWeapon;
            Mercenary = mercenary;
            // Special weapons gain the full config amount per RecoverEnergy call. Others gain a
            // per-second value spread over ticks, e.g. 0.5 at rate 20 gives 0.025 per tick.
            EnergyRecovery = CmWeapon.EnergyRecovery / (isSpecial ? 1f : this.game.ServerUpdateFrequency);

            var edgeProjectiles = CmWeapon.Projectiles - 1;
            // With a single projectile the divisor is clamped to 1, which avoids dividing by zero.
            angleStep = CmWeapon.Angle / (edgeProjectiles < 1 ? 1 : edgeProjectiles);

            durationCounter = (int)(CmWeapon.Duration * this.game.ServerUpdateFrequency);
            firstAngle = (-CmWeapon.Angle) / 2;

            meleeInterval = (int)(CmWeapon.MeleeInterval * this.game.ServerUpdateFrequency);
            meleeIntervalCounter = 0;

            Reset(true);
        }

        public bool IsSpecial
        {
            get { return isSpecial; }
        }

        public bool ReadyForMelee
        { 
            get { return meleeIntervalCounter <= 0; }
        }

        public void Reset(bool resetEnergy)
        {
            if (resetEnergy)
            {
                // Special weapons start empty and must charge; ordinary ones start full.
                Energy = isSpecial ? 0f : 1f;
            }
            Health = CmWeapon.Health;
            fireCounter = 0;
            fireIndex = 0;
            reloadCounter = 0;
            firingCounter = 0;
            currentLinearSpeed = 0;
            // Clearing firing through StopFiring means StoppedFiring is raised only if a burst was
            // running.
            StopFiring();
        }

        public bool IsParabolic()
        {
            return CmWeapon.HasProjectile && CmWeapon.Projectile.Gravity != 0;
        }

        public void SetTarget(Entity target)
        {
            Target = target;
        }

        public void UpdateEnergy(float energy)
        {
            Energy = energy;
            DispatchUpdatedEvent();
        }

        public void DrainEnergy(float amount)
        {
            Energy -= amount;
            if (Energy < 0)
            {
                Energy = 0f;
            }
        }

        public void RecoverEnergy(float multiplier)
        {
            // While reload ticks remain, each call spends one tick instead of adding energy.
            if (reloadCounter <= 0)
            {
                Energy += EnergyRecovery * multiplier;
                if (Energy > 1)
                {
                    Energy = 1f;
                }
            }
            else
            {
                reloadCounter--;
            }
        }

        public bool IsFiring()
        {
            return firing;
        }

        public bool IsMelee()
        {
            return (CmWeapon.MeleeRange > 0);
        }

        public void StartFiring(float angle, float range)
        {
            firing = true;
            // Restarts the whole burst even if one is already running; FireDelay[0] is the wait
            // before the first shot.
            fireCounter = (int)(CmWeapon.FireDelay[0] * game.ServerUpdateFrequency);

            FireAngle = angle;
            FireRange = range;

            fireIndex = 0;
            firingCounter = (int)(CmWeapon.FiringDuration * game.ServerUpdateFrequency);
            durationCounter = (int)(CmWeapon.Duration * game.ServerUpdateFrequency);
            reloadCounter = (int)(CmWeapon.ReloadDuration * game.ServerUpdateFrequency);

            // Clearing the melee interval makes ReadyForMelee true immediately after starting to
            // fire.
            meleeIntervalCounter = 0;
            StartedFiring?.Invoke(this, angle);
        }

        public void ResetMelee()
        {
            meleeIntervalCounter = meleeInterval;
        }

        public bool IsCoolingdown()
        {
            return firingCounter > 0;
        }

        public override void Update(CollisionResult collisions)
        {
            if (Alive)
            {
                // Substract firing counter
                if (firingCounter > 0)
                {
                    firingCounter -= 1;
                }

                // Substract duration counter
                if (durationCounter > 0)
                {
                    durationCounter -= 1;
                }

                // Kill self, if duration has finished
                if (durationCounter <= 0 && fireIndex >= CmWeapon.Projectiles)
                {
                    if (!CmWeapon.Wielded)
                    {
                        Alive = false;
                    }
                    StopFiring();
                }

                if (meleeIntervalCounter > 0)
                {
                    meleeIntervalCounter--;
                }

                // Update self, if wielded
                if (CmWeapon.Wielded && Mercenary != null)
                {
                    // Wielded weapons ride on their owner, copying its position and heading each
                    // tick.
                    Collider.Position = Mercenary.Collider.Position;
                    Angle = Mercenary.Angle;
                }

                // Update homing search
                if (CmWeapon.Homing > 0)
                {
                    // Projectile homing drops a target that is beyond the projectile's range or
                    // out of sight, then asks the game for a new one whenever there is none or it
                    // is dead.
                    if (CmWeapon.Projectile != null) // Search target for projectile based
                    {
                        if ((Target != null) && (Point.DistanceXZ(Collider.Position, Target.Collider.Position) > CmWeapon.Projectile.Range))
                        {
                            Target = null;
                        }

                        if ((Target != null) && !game.LineOfSight(Collider.Position, Target.Collider.Position, 0.2f, 0.5f))
                        {
                            Target = null;
                        }
                        if (Target == null || !Target.Alive)
                        {
                            game.FindTargetForWeapon(this);
                        }
                    }
                    else if (Target != null) // Beam target
                    {
                        // Weapons without a projectile turn the weapon itself toward the target at
                        // rate 2.
                        var change = Target.Collider.Position - Collider.Position;
                        Angle = FloatUtils.ApproximateToAngle(Angle, change.Angle(), 2, 300);
                    }
                }

                // Unlike Projectile, the base update runs only while this weapon is alive.
                base.Update(collisions);
            }
        }

        public void StopFiring()
        {
            // The guard makes StoppedFiring fire once per burst even though several paths call
            // StopFiring.
            if (firing)
            {
                firing = false;
                StoppedFiring?.Invoke(this);
            }
        }

        public override void ComputeSpeed()
        {
            // Moves the weapon entity itself toward its target. Speed eases 10% per call toward
            // CmWeapon.Speed and is built from the heading before this call's turn, so the
            // steering shows up in movement one tick later.
            if (firing || CmWeapon.Calibre == 0)
            {
                // Update homing target
                if (CmWeapon.Homing > 0 && Target != null)
                {
                    var offsets = CmWeapon.ProjectileOffset;
                    Point projectilePosition = Collider.Position;
                    if (Mercenary != null)
                    {
                        // The configured muzzle offset is rotated by the owner's heading, so
                        // distance and direction are measured from the shot's origin.
                        projectilePosition += new Point(offsets[0], offsets[1], offsets[2]).RotateY(Mercenary.Angle);
                    }

                    var change = Target.Collider.Position - projectilePosition;
                    var distance = Point.ModuleXZ(change);
                    float targetSpeed = CmWeapon.Speed;

                    currentLinearSpeed = FloatUtils.Interpolate(currentLinearSpeed, targetSpeed, 0.1f);
                    Speed = new Point(currentLinearSpeed, Angle);

                    // Skips turning when almost on top of the target, where the direction of a
                    // tiny vector is unreliable.
                    if (distance > 0.01f)
                    {
                        Angle = FloatUtils.ApproximateToAngle(Angle, change.Angle(), CmWeapon.Homing, 200);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a flat array of angle and range pairs, e.g. [a0, r0, a1, r1]. The loop emits
        /// every shot whose delay has run out in this call. A weapon with no projectiles returns
        /// just FireAngle while firing, and every weapon returns an empty array when not firing.
        /// </summary>
        public float[] UpdateFire()
        {
            FinishedFiring = false;

            List<float> angles = new List<float>();
            if (firing)
            {
                if (CmWeapon.Projectiles > 0)
                {
                    bool fired = false;
                    while (fireIndex < CmWeapon.Projectiles && fireCounter <= 0)
                    {
                        // Subtracting half of RandomiseAngle centres the random spread on the
                        // aimed angle.
                        float offset = RandomUtils.GetRandom(0, CmWeapon.RandomiseAngle) - (CmWeapon.RandomiseAngle / 2f);
                        // ForwardFire weapons shoot along their own heading, ignoring the fan, the
                        // aim and the random spread.
                        float angle = CmWeapon.ForwardFire ? Angle : FireAngle + firstAngle + (angleStep * fireIndex) + offset;
                        // Without ammo a shot is still counted in fireIndex but is not emitted.
                        if (IsSpecial || CmWeapon.Calibre == 0 || Mercenary == null || Mercenary.GetAmmo(CmWeapon.Calibre) > 0)
                        {
                            angles.Add(angle);
                            angles.Add(FireRange);
                            fired = true;
                        }

                        fireIndex += 1;
                        if (fireIndex >= CmWeapon.Projectiles)
                        {
                            StopFiring();
                            FinishedFiring = true;
                        }
                        else
                        {
                            // Delays past the end of FireDelay reuse its last entry. For example,
                            // [0, 0.1] at rate 20 gives the first shot at once and each later one
                            // 2 ticks apart.
                            int delayIndex = fireIndex;
                            if (delayIndex > CmWeapon.FireDelay.Length - 1)
                            {
                                delayIndex = CmWeapon.FireDelay.Length - 1;
                            }
                            fireCounter = (int)(CmWeapon.FireDelay[delayIndex] * game.ServerUpdateFrequency);
                        }
                    }

                    // A homing weapon without a target holds its counter, so its next shot waits
                    // until a target is found.
                    if (CmWeapon.Homing == 0 || Target != null)
                    {
                        fireCounter -= 1;
                    }
                    // One unit of ammo is used per call that emitted anything, however many shots
                    // left in that call.
                    if (fired && !isSpecial && Mercenary != null)
                    {
                        Mercenary.UseAmmo(CmWeapon.Calibre);
                    }
                }
                else
                {
                    return new float[] { FireAngle };
                }
            }
            return angles.ToArray();
        }

        public bool CanFire()
        {
            if (isSpecial)
            {
                // A special weapon needs at least 1/CmWeapon.Energy of charge, e.g. 0.25 when
                // Energy is 4; the small tolerance absorbs float rounding.
                return Energy + 0.0001f >= 1.0f/CmWeapon.Energy && firingCounter <= 0;
            }
            if (Mercenary == null)
            {
                return firingCounter <= 0;
            }
            return (CmWeapon.Calibre == 0 || Mercenary.GetAmmo(CmWeapon.Calibre) > 0) && firingCounter <= 0;
        }

        public float GetFinalDamage(float damage)
        {
            if (Mercenary != null)
            {
                // The owner's bonus scales damage up proportionally, e.g. 10 with a 0.2 bonus
                // gives 12.
                var bonus = IsSpecial ? Mercenary.SpecialDamageBonus : Mercenary.DamageBonus;
                damage *= 1 + bonus;
            }
            return damage;
        }

        public void DoDamage(float damage)
        {
            Health -= damage;
            // Health is clamped at 0; a wielded weapon survives destruction but stops firing.
            if (Health <= 0)
            {
                Health = 0;
                if (!CmWeapon.Wielded)
                {
                    Alive = false;
                }
                StopFiring();
            }
        }

        public override void Destroy()
        {
            // Unlike DoDamage, this kills the weapon even when wielded and drops any pending shot
            // delay.
            Alive = false;
            fireCounter = 0;
            StopFiring();
        }
    }
}
