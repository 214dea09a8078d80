/*
 * Binds a controller to at most one mercenary at a time. SetMercenary unhooks the old mercenary's
 * Dead event and clears its controller. It then hooks and registers the new mercenary and raises
 * MercenaryChanged with both, even when they are the same object. Deaths are routed to
 * ProcessMercenaryDeath, which, like GetMatchmakingValue, does nothing until a subclass overrides
 * it.
 */
namespace Pellabex.Senso.Model
{
  public class MercenaryController
  {
    public MercenaryController()
    {
    }

    public Mercenary Mercenary { get; private set; }

    public delegate void MercenaryChangedEventHandler(MercenaryController controller, Mercenary oldMercenary, Mercenary newMercenary);

    public event MercenaryChangedEventHandler MercenaryChanged;

    public virtual void SetMercenary(Mercenary mercenary, int matchmakingRank)
    {
      Mercenary oldMercenary = Mercenary;
      if (Mercenary != null)
      {
        Mercenary.Dead -= Mercenary_Dead;
        Mercenary.SetController(null, 0);
      }
      Mercenary = mercenary;
      if (mercenary != null)
      {
        Mercenary.Dead += Mercenary_Dead;
        Mercenary.SetController(this, matchmakingRank);
      }
      if (MercenaryChanged != null)
      {
        MercenaryChanged(this, oldMercenary, mercenary);
      }
    }

    protected virtual void ProcessMercenaryDeath()
    {
    }

    private void Mercenary_Dead(Mercenary mercenary, Mercenary Killer, Weapon weapon)
    {
      ProcessMercenaryDeath();
    }

    public virtual float GetMatchmakingValue()
    {
      return 0.0f;
    }
  }
}
