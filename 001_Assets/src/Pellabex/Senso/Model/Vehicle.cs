/*
 * Drives a two-button mercenary. ComputeSpeed maps the left and right key states onto heading and
 * target speed through a three-state direction machine (None, Forward, Backwards). Holding both
 * keys for several ticks switches into reverse. It then eases the actual speed toward the target
 * and writes Speed. Move applies the base movement unless stunned and turns the heading toward the
 * direction of travel. The stun, confusion and anchor counters change this handling: stun freezes
 * input, confusion swaps the keys, and anchor pins the speed at zero.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
    public class Vehicle : Mercenary
    {
        /// <summary>
        /// Starts as None, the enum default, until a key press moves it to Forward.
        /// </summary>
        private MercenaryDirection direction;

        private readonly float maxEnergy;
        /// <summary>
        /// Debounce count of ticks both keys must stay held before reversing; it is re-armed to 5
        /// whenever they are not both held.
        /// </summary>
        private int walkBackwardsCounter;
        private int stunCounter;
        private int confusionCounter;
        private int hazardCounter;
        private int anchorCounter;
        private int energyRecoveryCounter;

        private bool FiringSpecial;
        private Point FireTarget = new Point();
        private int revealedCounter;

        public bool LeftPressed;
        public bool RightPressed;

        public Vehicle(int id, CMClass cmClass, byte teamIndex, byte mercenaryIndex, Game game) : base(id, 1, cmClass, game, string.Empty, 255, -1)
        {
        }

        public override void ComputeSpeed()
        {
            // While stunned, nothing is updated, so Speed keeps whatever value it had last tick.
            if (stunCounter > 0)
            {
                return;
            }

            // Without confusion the local left reads RightPressed and right reads LeftPressed;
            // confusion swaps them back to the raw fields, reversing the steering.
            bool left = confusionCounter > 0 ? LeftPressed : RightPressed;
            bool right = confusionCounter > 0 ? RightPressed : LeftPressed;

            if (!Alive)
            {
                return;
            }
            // Begin walking backwards
            else if (direction != MercenaryDirection.Backwards)
            {
                // With the counter at 5, held ticks count it 4, 3, 2, 1, 0, and the fifth such
                // tick switches to reverse. From 0 (the very first press) one extra tick is spent
                // arming it.
                if (left && right)
                {
                    // Wait a couple of ticks to smooth out
                    if (walkBackwardsCounter == 0)
                    {
                        walkBackwardsCounter = 5;
                    }
                    else
                    {
                        walkBackwardsCounter -= 1;
                        if (walkBackwardsCounter == 0)
                        {
                            // Per-second config speeds divided by the tick rate give movement per
                            // tick; the same scaling is used for every speed and rotation below.
                            TargetLinearSpeed = CmClass.BackwardSpeed / game.ServerUpdateFrequency;
                            direction = MercenaryDirection.Backwards;
                        }
                    }
                }
                else
                {
                    walkBackwardsCounter = 5;
                }
            }

            // Read key state
            switch (direction)
            {
                // From rest, a single key both turns and starts forward motion; both keys turn
                // nothing here, since the debounce above handles them.
                case MercenaryDirection.None:
                    if (left && right)
                    {
                        // Keep pressing -> nothing
                    }
                    else if (!left && right)
                    {
                        // Right -> forward
                        Angle += CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
                        // Wraps the heading back into 0..360; 360 itself is not wrapped because
                        // the test is strict.
                        if (Angle > 360)
                        {
                            Angle -= 360;
                        }
                        TargetLinearSpeed = CmClass.ForwardSpeed / game.ServerUpdateFrequency;
                        direction = MercenaryDirection.Forward;
                    }
                    else if (left && !right)
                    {
                        // Left -> forward
                        Angle -= CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
                        if (Angle < 0)
                        {
                            Angle += 360;
                        }
                        TargetLinearSpeed = CmClass.ForwardSpeed / game.ServerUpdateFrequency;
                        direction = MercenaryDirection.Forward;
                    }
                    break;
                // Turning keeps the forward target speed. Releasing both keys only returns to None
                // and leaves TargetLinearSpeed as it was, so the speed keeps easing toward that
                // target.
                case MercenaryDirection.Forward:
                    if (left && right)
                    {
                        // Keep pressing -> nothing
                    }
                    else if (!left && right)
                    {
                        // Right -> forward
                        Angle += CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
                        if (Angle > 360)
                        {
                            Angle -= 360;
                        }
                    }
                    else if (left && !right)
                    {
                        // Left -> forward
                        Angle -= CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
                        if (Angle < 0)
                        {
                            Angle += 360;
                        }
                    }
                    else
                    {
                        direction = MercenaryDirection.None;
                    }
                    break;
                // Holding both keys keeps reversing, a single key turns at the backward rotation
                // speed, and releasing both clears the target speed and returns to None.
                case MercenaryDirection.Backwards:
                    if (left && right)
                    {
                        // Keep pressing -> nothing
                    }
                    else if (!left && right)
                    {
                        // Right -> backwards
                        Angle += CmClass.BackwardRotationSpeed / game.ServerUpdateFrequency;
                        if (Angle > 360)
                        {
                            Angle -= 360;
                        }
                    }
                    else if (left && !right)
                    {
                        // Left -> backwards
                        Angle -= CmClass.BackwardRotationSpeed / game.ServerUpdateFrequency;
                        if (Angle < 0)
                        {
                            Angle += 360;
                        }
                    }
                    else
                    {
                        TargetLinearSpeed = 0;
                        direction = MercenaryDirection.None;
                    }
                    break;
            }

            // Anchored?
            if (anchorCounter > 0)
            {
                // Anchoring zeroes both speeds every tick, but the heading changes made above
                // still apply.
                CurrentLinearSpeed = 0;
                TargetLinearSpeed = 0;
            }
            // Interpolate based on mercenary direction
            else if (direction == MercenaryDirection.None || direction == MercenaryDirection.Forward)
            {
                // None shares the forward easing factor; only Backwards uses the backward one.
                CurrentLinearSpeed = FloatUtils.Interpolate(CurrentLinearSpeed, TargetLinearSpeed, CmClass.ForwardInterpolationFactor);
            }
            else
            {
                CurrentLinearSpeed = FloatUtils.Interpolate(CurrentLinearSpeed, TargetLinearSpeed, CmClass.BackwardInterpolationFactor);
            }

            Speed = new Point(CurrentLinearSpeed, Angle);
        }

        public override void Move(Point position)
        {
            // A stun skips the positional move, but the heading below is still turned.
            if (stunCounter == 0)
            {
                base.Move(position);
            }

            // Measured after base.Move, so it uses whatever collider position that call left.
            var change = position - Collider.Position;

            float angle = change.Angle();
            if (angle < 0)
            {
                angle += 360;
            }
            if (angle > 360)
            {
                angle -= 360;
            }

            // Eases the heading toward the movement direction at rate 5 rather than snapping to
            // it.
            Angle = FloatUtils.ApproximateToAngle(Angle, angle, 5, 85);
        }

        public override string ToString()
        {
            return $"{TeamIndex}:{Id}";
        }
    }
}
