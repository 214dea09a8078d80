/*
 * An entity for an explosion caused by a weapon. Its configured duration is converted to server
 * ticks: 0.5 at 30 per second gives 15.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
    public class Explosion : Entity {
        public CMExplosion CmExplosion;
        public Weapon Weapon;

        public int Duration;

        public Explosion(Game game, int id, CMExplosion cMExplosion, Weapon weapon) : base(game, id, EntityType.Explosion) {
            CmExplosion = cMExplosion;
            Weapon = weapon;

            Duration = (int)(cMExplosion.Duration * this.game.ServerUpdateFrequency);
        }
    }
}
