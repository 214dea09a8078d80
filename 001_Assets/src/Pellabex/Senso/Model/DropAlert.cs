/*
 * An entity of type DropAlert that only holds a Weapon reference.
 */
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
    public class DropAlert : Entity {
        public Weapon Weapon;

        public DropAlert(Game game, int id, Weapon weapon) : base(game, id, EntityType.DropAlert) {
            this.Weapon = weapon;
        }
    }
}
