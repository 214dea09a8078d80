/*
 * A collectible item entity. Its type is parsed from config, and that type sets its fall gravity.
 * It counts down an interaction cooldown each tick and falls until it rests at ground height.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
    public class Item : Entity {

        public ItemType ItemType;
        public CMItem CmItem;
        public int InteractionCooldown;
        public float Value;

        private float interactionRadius;
        public bool NoBots;

        public Item(Game game, int id, CMItem cmItem, float value) : base(game, id, EntityType.Item) {
            CmItem = cmItem;
            // If parsing fails, ItemType stays at the enum's default value.
            System.Enum.TryParse(cmItem.ItemType, out ItemType);

            // The field initializer below runs before this line, so this choice overrides it:
            // Supply items fall slowly.
            gravity = this.ItemType == ItemType.Supply ? -0.03f : -0.9f;

            Value = value;
            interactionRadius = cmItem.InteractionRadius;
        }

        public Cylinder GetInteractionArea() {
            return new Cylinder(Collider.Position, interactionRadius, 1f);
        }

        protected float gravity = -0.9f;
        public override void ComputeSpeed() {
            base.ComputeSpeed();
            // Unlike Crate, gravity is only added while the item is above ground, and resting
            // clears every speed component.
            if (Collider.Position.Y <= 0.01f) {
                Collider.Position.Y = 0.01f;
                Speed.X = 0;
                Speed.Z = 0;
                Speed.Y = 0;
                Resting = true;
            } else {
                Speed += new Point(0f, gravity / game.ServerUpdateFrequency, 0f);
            }
        }

        public override void Update(Senso.Physics.CollisionResult collisions) {
            base.Update(collisions);
            // The cooldown drops one per tick and stops at zero.
            if (InteractionCooldown > 0) {
                InteractionCooldown--;
            }
        }

        public override string ToString() {
            return Id.ToString();
        }

        public void ProcessColletion(Mercenary mercenary) {
            gravity = -0.9f;
        }

        public override int GetInteractionTime() {
            return (int)(CmItem.InteractionTime * game.ServerUpdateFrequency);
        }
    }
}
