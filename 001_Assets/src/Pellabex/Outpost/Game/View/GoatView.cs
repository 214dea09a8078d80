/*
 * When a goat weapon view is returned, it takes a view from the "puff_big" pool, places it at the
 * goat's position and initialises it before the base return runs.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Vfx;

namespace Pellabex.Outpost.Game.View
{
  public class GoatView : WeaponView
  {
    public override void Return()
    {
      // spawn Puff Big at Goat's position

      PoolManager pool = PoolingManager.GetPoolManager("puff_big");

      ParticleView modelPuff = pool.Get() as ParticleView;
      modelPuff.transform.position = transform.position;
      modelPuff.Init(pool, true);
      base.Return();
    }
  }
}
