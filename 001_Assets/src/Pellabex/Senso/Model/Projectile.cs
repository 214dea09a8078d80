/*
 * Simulates a fired shot tick by tick. Each Update applies gravity and horizontal acceleration,
 * bounces off or dies on collisions, spends range by the horizontal distance moved, and counts
 * down a tick lifetime. It then steers toward either the owner's aim or a homing target, and
 * finally hands over to the base entity update. Its per-shot limits start from the CMProjectile
 * config: Bounces and Range are copied at construction and consumed over the projectile's life.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Represents a ray or projectile shot from a weapon.
    /// </summary>
    public class Projectile : Entity
    {
        public CMProjectile CmProjectile;
        public Weapon Weapon;
        public int Bounces;
        public float Range;

        public Mercenary Target;
        public Entity lastEntityHit = null;

        /// <summary>
        /// Tick rate squared; dividing a per-second-squared acceleration by it gives the change in
        /// speed per tick, e.g. a rate of 20 gives 400.
        /// </summary>
        private float squareFreq;

        /// <summary>
        /// Remaining lifetime in ticks, e.g. Duration 1.5 at rate 20 gives 30. Update only counts
        /// it down while positive, so 0 means no time limit.
        /// </summary>
        private int duration;

        public Projectile(Game game, int id, CMProjectile cmProjectile, Weapon weapon)
            : base(game, id, EntityType.Projectile)
        {
            CmProjectile = cmProjectile;
            Weapon = weapon;
            Bounces = cmProjectile.Bounces;
            Range = cmProjectile.Range;
            squareFreq = game.ServerUpdateFrequency;
            squareFreq *= squareFreq;
            // The cast truncates, so a Duration shorter than one tick yields 0 and the projectile
            // then never expires by time.
            duration = (int)(cmProjectile.Duration * game.ServerUpdateFrequency);
        }

        public override void Update(CollisionResult collisions)
        {
            if (Alive)
            {
                // Gravity acceleration
                if (CmProjectile.Gravity != 0)
                {
                    Speed.Y += CmProjectile.Gravity / squareFreq;
                }

                // Speed acceleration
                if (CmProjectile.AccelerationXZ > 0)
                {
                    // Adds an acceleration of that size along the current heading, then rebuilds
                    // the speed at MaxSpeedXZ on the same heading if the horizontal magnitude went
                    // past it.
                    Speed += new Point(CmProjectile.AccelerationXZ / squareFreq, Speed.Angle());
                    if (Point.ModuleXZ(Speed) > CmProjectile.MaxSpeedXZ)
                    {
                        Speed = new Point(CmProjectile.MaxSpeedXZ, Speed.Angle());
                    }
                }

                // Process collision
                if (collisions.Any && Collider.Radius > 0)
                {
                    // Projectiles with a zero collider radius skip bounce handling entirely.
                    ProcessCollision(collisions);
                }

                // Decrement range
                Range -= Point.ModuleXZ(Speed);
                // Range is spent by horizontal distance per tick; the small threshold absorbs
                // float rounding so a shot does not live one extra tick on a tiny remainder.
                if (Range <= 0.001f)
                {
                    Alive = false;
                }
                else
                {
                    // Decrement duration

                    if (duration > 0)
                    {
                        duration--;
                        if (duration <= 0)
                        {
                            Alive = false;
                        }
                    }

                    // Homing
                    if (CmProjectile.Guided && Weapon.Mercenary != null && Weapon.Mercenary.GuidedProjectile == this)
                    {
                        // Guided steering takes priority over homing and lasts only while the
                        // owner's GuidedProjectile is still this instance; the turn rate here is
                        // MaxTurnSpeed, while homing uses the Homing value itself as its rate.
                        TurnToAngle(Weapon.Mercenary.Angle, CmProjectile.MaxTurnSpeed);
                    }
                    else if (CmProjectile.Homing > 0 && Target != null)
                    {
                        TurnToAngle((Target.Collider.Position - Collider.Position).Angle(), CmProjectile.Homing);
                    }
                }
            }

            // Runs even after the projectile has died this tick.
            base.Update(collisions);
        }

        /// <summary>
        /// Rotates the heading toward the wanted angle by at most the given rate, then rebuilds
        /// Speed with the same horizontal magnitude along the new heading.
        /// </summary>
        private void TurnToAngle(float angle, float rate)
        {
            Angle = Pellabex.Senso.Math.FloatUtils.ApproximateToAngle(Angle, angle, rate, 200);
            Speed = new Point(Point.ModuleXZ(Speed), Angle);
        }

        public void SetTarget(Mercenary target)
        {
            Target = target;
        }

        public void StopAt(Point position)
        {
            // Piercing projectiles ignore the stop and keep flying.
            if (!CmProjectile.Piercing)
            {
                Collider.Position = position;
                Speed = new Point(0, 0, 0);
            }
        }

        private void ProcessCollision(CollisionResult collisions)
        {
            // A hit while inside a collider, or with no bounces left, kills the shot. Otherwise
            // each flagged side pair reflects one speed component and costs a bounce. A corner hit
            // flagging two pairs therefore costs two, so Bounces can drop below zero and the next
            // collision kills.
            if (Bounces <= 0 || collisions.Inside)
            {
                Alive = false;
            }
            else
            {
                if (collisions.Right || collisions.Left)
                {
                    Speed.X = -Speed.X * CmProjectile.BounceDragXZ;
                    Speed.Z = Speed.Z * CmProjectile.BounceDragXZ;
                    Bounces -= 1;
                }

                if (collisions.Back || collisions.Front)
                {
                    Speed.Y = -Speed.Y * CmProjectile.BounceDragY;
                    Bounces -= 1;
                }

                if (collisions.Bottom || collisions.Top)
                {
                    Speed.Z = -Speed.Z * CmProjectile.BounceDragXZ;
                    Speed.X = Speed.X * CmProjectile.BounceDragXZ;
                    Bounces -= 1;
                }
                // The heading is re-derived from the reflected velocity so later steering starts
                // from the new direction.
                Angle = Speed.Angle();
            }
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
