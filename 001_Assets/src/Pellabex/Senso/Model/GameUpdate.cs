/*
 * Defines the payload objects for server game messages: a base type that holds only a
 * ServerMessageCode, and one subclass per message whose constructor fixes that code and fills
 * public fields with the data the message needs. Each subclass constructor assigns a different
 * code, and no two subclasses share one, so code holding a GameUpdate can read MessageCode to
 * learn which subclass it has and which fields to read. The types only hold data and check
 * nothing. Any field may therefore be null or out of range exactly as the caller passed it.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Senso.Model
{
  /// <summary>
  /// Constructing the base type directly leaves MessageCode at the enum's default value of zero,
  /// because only the subclass constructors assign it.
  /// </summary>
  public class GameUpdate
  {
    /// <summary>
    /// The field is public and writable, so a caller can overwrite the code set by a subclass
    /// constructor and make it disagree with that subclass's fields.
    /// </summary>
    public ServerMessageCode MessageCode;
  }

  /// <summary>
  /// Most Update, In and Out variants for mercenaries, projectiles, items, weapons, crates,
  /// explosions and drop alerts hold just the one object, and only the message code tells them
  /// apart. The exceptions are GameUpdate_ProjectileIn, which adds Range, and GameUpdate_CrateOut,
  /// which adds a Weapon.
  /// </summary>
  public class GameUpdate_MercenaryUpdate : GameUpdate
  {
    public GameUpdate_MercenaryUpdate(Mercenary mercenary)
    {
      MessageCode = ServerMessageCode.MercenaryUpdate;
      Mercenary = mercenary;
    }

    public Mercenary Mercenary;
  }

  public class GameUpdate_ProjectileUpdate : GameUpdate
  {
    public GameUpdate_ProjectileUpdate(Projectile projectile)
    {
      MessageCode = ServerMessageCode.ProjectileUpdate;
      Projectile = projectile;
    }

    public Projectile Projectile;
  }

  public class GameUpdate_ItemUpdate : GameUpdate
  {
    public GameUpdate_ItemUpdate(Item item)
    {
      MessageCode = ServerMessageCode.ItemUpdate;
      Item = item;
    }

    public Item Item;
  }

  public class GameUpdate_ProjectileIn : GameUpdate
  {
    /// <summary>
    /// Unlike every other In update, a projectile entering also carries a float range alongside the
    /// projectile reference.
    /// </summary>
    public GameUpdate_ProjectileIn(Projectile projectile, float range)
    {
      MessageCode = ServerMessageCode.ProjectileIn;
      Projectile = projectile;
      Range = range;
    }

    public Projectile Projectile;
    public float Range;
  }

  public class GameUpdate_ItemIn : GameUpdate
  {
    public GameUpdate_ItemIn(Item item)
    {
      MessageCode = ServerMessageCode.ItemIn;
      Item = item;
    }

    public Item Item;
  }

  public class GameUpdate_ItemOut : GameUpdate
  {
    public GameUpdate_ItemOut(Item item)
    {
      MessageCode = ServerMessageCode.ItemOut;
      Item = item;
    }

    public Item Item;
  }

  /// <summary>
  /// Carries the mercenary and the ItemType whose count changed, but no count value.
  /// </summary>
  public class GameUpdate_MercenaryItemCountUpdate : GameUpdate
  {
    public GameUpdate_MercenaryItemCountUpdate(Mercenary mercenary, ItemType type)
    {
      MessageCode = ServerMessageCode.MercenaryItemCountUpdate;
      Mercenary = mercenary;
      Type = type;
    }

    public Mercenary Mercenary;
    public ItemType Type;
  }

  public class GameUpdate_ExplosionIn : GameUpdate
  {
    public GameUpdate_ExplosionIn(Explosion explosion)
    {
      MessageCode = ServerMessageCode.ExplosionIn;
      Explosion = explosion;
    }

    public Explosion Explosion;
  }

  public class GameUpdate_WeaponIn : GameUpdate
  {
    public GameUpdate_WeaponIn(Weapon weapon)
    {
      MessageCode = ServerMessageCode.WeaponIn;
      Weapon = weapon;
    }

    public Weapon Weapon;
  }

  public class GameUpdate_CrateIn : GameUpdate
  {
    public GameUpdate_CrateIn(Crate crate)
    {
      MessageCode = ServerMessageCode.CrateIn;
      Crate = crate;
    }

    public Crate Crate;
  }

  public class GameUpdate_WeaponOut : GameUpdate
  {
    public GameUpdate_WeaponOut(Weapon weapon)
    {
      MessageCode = ServerMessageCode.WeaponOut;
      Weapon = weapon;
    }

    public Weapon Weapon;
  }

  public class GameUpdate_CrateOut : GameUpdate
  {
    /// <summary>
    /// The only Out update that carries a second object: the crate leaving is paired with a Weapon
    /// reference.
    /// </summary>
    public GameUpdate_CrateOut(Crate crate, Weapon weapon)
    {
      MessageCode = ServerMessageCode.CrateOut;
      Crate = crate;
      Weapon = weapon;
    }

    public Crate Crate;
    public Weapon Weapon;
  }

  public class GameUpdate_CrateEnergyUpdate : GameUpdate
  {
    /// <summary>
    /// Holds the same payload as GameUpdate_CrateUpdate; only the message code differs.
    /// </summary>
    public GameUpdate_CrateEnergyUpdate(Crate crate)
    {
      MessageCode = ServerMessageCode.CrateEnergyUpdate;
      Crate = crate;
    }

    public Crate Crate;
  }

  public class GameUpdate_WeaponUpdate : GameUpdate
  {
    public GameUpdate_WeaponUpdate(Weapon weapon)
    {
      MessageCode = ServerMessageCode.WeaponUpdate;
      Weapon = weapon;
    }

    public Weapon Weapon;
  }

  public class GameUpdate_ProjectileOut : GameUpdate
  {
    public GameUpdate_ProjectileOut(Projectile projectile)
    {
      MessageCode = ServerMessageCode.ProjectileOut;
      Projectile = projectile;
    }

    public Projectile Projectile;
  }

  public class GameUpdate_ProjectileImpact : GameUpdate
  {
    /// <summary>
    /// Has the same shape as GameUpdate_ExplosionImpact: the source object, the Entity hit, an
    /// effect id string and a float damage amount. Only the type of the source and the message code
    /// differ.
    /// </summary>
    public GameUpdate_ProjectileImpact(Projectile projectile, Entity entity, string effectId, float damage)
    {
      MessageCode = ServerMessageCode.ProjectileImpact;
      Projectile = projectile;
      Entity = entity;
      EffectId = effectId;
      Damage = damage;
    }

    public Projectile Projectile;
    public Entity Entity;
    public string EffectId;
    public float Damage;
  }

  public class GameUpdate_ProjectileSetTarget : GameUpdate
  {
    /// <summary>
    /// The target here is typed as Mercenary, while GameUpdate_WeaponSetTarget accepts any Entity
    /// as its target.
    /// </summary>
    public GameUpdate_ProjectileSetTarget(Projectile projectile, Mercenary mercenary)
    {
      MessageCode = ServerMessageCode.ProjectileSetTarget;
      Projectile = projectile;
      Mercenary = mercenary;
    }

    public Projectile Projectile;
    public Mercenary Mercenary;
  }

  public class GameUpdate_WeaponSetTarget : GameUpdate
  {
    public GameUpdate_WeaponSetTarget(Weapon weapon, Entity entity)
    {
      MessageCode = ServerMessageCode.WeaponSetTarget;
      Weapon = weapon;
      Entity = entity;
    }

    public Weapon Weapon;
    public Entity Entity;
  }

  public class GameUpdate_ExplosionImpact : GameUpdate
  {
    public GameUpdate_ExplosionImpact(Explosion explosion, Entity entity, string effectId, float damage)
    {
      MessageCode = ServerMessageCode.ExplosionImpact;
      Explosion = explosion;
      Entity = entity;
      EffectId = effectId;
      Damage = damage;
    }

    public Explosion Explosion;
    public Entity Entity;
    public string EffectId;
    public float Damage;
  }

  public class GameUpdate_MercenaryDead : GameUpdate
  {
    /// <summary>
    /// Besides the dead mercenary and Killer, carries a RespawnTime and a full X, Y, Z position as
    /// three separate floats. Nothing here stops Killer from being null or the same object as
    /// Mercenary.
    /// </summary>
    public GameUpdate_MercenaryDead(Mercenary mercenary, Mercenary killer, float respawnTime, float x, float y, float z)
    {
      MessageCode = ServerMessageCode.MercenaryDead;
      Mercenary = mercenary;
      Killer = killer;
      RespawnTime = respawnTime;
      X = x;
      Y = y;
      Z = z;
    }

    public Mercenary Mercenary;
    public Mercenary Killer;
    public float RespawnTime;
    public float X;
    public float Y;
    public float Z;
  }

  public class GameUpdate_MercenaryEffect : GameUpdate
  {
    /// <summary>
    /// Duration is an int, while the other timing values in these updates are floats.
    /// </summary>
    public GameUpdate_MercenaryEffect(Mercenary mercenary, string effect, int duration)
    {
      MessageCode = ServerMessageCode.MercenaryEffect;
      Mercenary = mercenary;
      Effect = effect;
      Duration = duration;
    }

    public Mercenary Mercenary;
    public string Effect;
    public int Duration;
  }

  public class GameUpdate_WeaponFire : GameUpdate
  {
    /// <summary>
    /// Carries both the firing mercenary and the weapon, the Special and Wielded flags, and a float
    /// Angle whose unit this code does not fix.
    /// </summary>
    public GameUpdate_WeaponFire(Mercenary mercenary, Weapon weapon, bool special, float angle, bool wielded)
    {
      MessageCode = ServerMessageCode.WeaponFire;
      Mercenary = mercenary;
      Weapon = weapon;
      Special = special;
      Angle = angle;
      Wielded = wielded;
    }

    public Mercenary Mercenary;
    public Weapon Weapon;
    public bool Special;
    public float Angle;
    public bool Wielded;
  }

  public class GameUpdate_WeaponStartFiring : GameUpdate
  {
    public GameUpdate_WeaponStartFiring(Weapon weapon)
    {
      MessageCode = ServerMessageCode.WeaponStartFiring;
      Weapon = weapon;
    }

    public Weapon Weapon;
  }

  public class GameUpdate_WeaponStopFiring : GameUpdate
  {
    public GameUpdate_WeaponStopFiring(Weapon weapon)
    {
      MessageCode = ServerMessageCode.WeaponStopFiring;
      Weapon = weapon;
    }

    public Weapon Weapon;
  }

  public class GameUpdate_TileDestroyed : GameUpdate
  {
    /// <summary>
    /// The destroyed and regenerated tile updates take the distinct DestroyingTile and
    /// RegeneratingTile types, not a shared tile type.
    /// </summary>
    public GameUpdate_TileDestroyed(DestroyingTile tile)
    {
      MessageCode = ServerMessageCode.TileDestroyed;
      Tile = tile;
    }

    public DestroyingTile Tile;
  }

  public class GameUpdate_TileRegenerated : GameUpdate
  {
    public GameUpdate_TileRegenerated(RegeneratingTile tile)
    {
      MessageCode = ServerMessageCode.TileRegenerated;
      Tile = tile;
    }

    public RegeneratingTile Tile;
  }

  public class GameUpdate_SupplyTeamItemCountUpdate : GameUpdate
  {
    /// <summary>
    /// All three values are bytes, so each is limited to 0–255. A caller holding an int must cast
    /// it, and an unchecked cast wraps: 300 becomes 300 − 256 = 44.
    /// </summary>
    public GameUpdate_SupplyTeamItemCountUpdate(byte teamIndex, byte itemCount, byte victoryCount)
    {
      MessageCode = ServerMessageCode.SupplyTeamItemCountUpdate;
      TeamIndex = teamIndex;
      ItemCount = itemCount;
      VictoryCount = victoryCount;
    }

    public byte TeamIndex;
    public byte ItemCount;
    public byte VictoryCount;
  }

  public class GameUpdate_MercenaryRespawn : GameUpdate
  {
    public GameUpdate_MercenaryRespawn(Mercenary mercenary)
    {
      MessageCode = ServerMessageCode.MercenaryRespawn;
      Mercenary = mercenary;
    }

    public Mercenary Mercenary;
  }

  public class GameUpdate_EntityVisibility : GameUpdate
  {
    public GameUpdate_EntityVisibility(Entity entity, bool visible)
    {
      MessageCode = ServerMessageCode.EntityVisibility;
      Entity = entity;
      Visible = visible;
    }

    public Entity Entity;
    public bool Visible;
  }

  public class GameUpdate_ShrinkImpact : GameUpdate
  {
    /// <summary>
    /// Has no source object, only the affected Entity and the Damage.
    /// </summary>
    public GameUpdate_ShrinkImpact(Entity entity, float damage)
    {
      MessageCode = ServerMessageCode.ShrinkImpact;
      Entity = entity;
      Damage = damage;
    }

    public Entity Entity;
    public float Damage;
  }

  public class GameUpdate_ShrinkWarning : GameUpdate
  {
    /// <summary>
    /// Describes a start centre and radius (StartX, StartZ, StartRadius) and a target centre and
    /// radius (X, Z, Radius), plus a Time and a Duration. Positions use only X and Z, with no Y,
    /// unlike GameUpdate_MercenaryDead.
    /// </summary>
    public GameUpdate_ShrinkWarning(float time, float startX, float startZ, float x, float z, float startRadius, float radius, float duration)
    {
      MessageCode = ServerMessageCode.ShrinkWarning;
      Time = time;
      StartX = startX;
      StartZ = startZ;
      X = x;
      Z = z;
      StartRadius = startRadius;
      Radius = radius;
      Duration = duration;
    }

    public float Time;
    public float StartX;
    public float StartZ;
    public float X;
    public float Z;
    public float StartRadius;
    public float Radius;
    public float Duration;
  }

  public class GameUpdate_Shrink : GameUpdate
  {
    /// <summary>
    /// Carries a single centre and radius, using the same field names as the target values of
    /// GameUpdate_ShrinkWarning.
    /// </summary>
    public GameUpdate_Shrink(float x, float z, float radius)
    {
      MessageCode = ServerMessageCode.Shrink;
      X = x;
      Z = z;
      Radius = radius;
    }

    public float X;
    public float Z;
    public float Radius;
  }

  public class GameUpdate_MercenaryStartGuidingProjectile : GameUpdate
  {
    /// <summary>
    /// The codes used here are StartGuidingProjectile and StopGuidingProjectile, without the
    /// Mercenary prefix that the class names have.
    /// </summary>
    public GameUpdate_MercenaryStartGuidingProjectile(Mercenary mercenary, Projectile projectile)
    {
      MessageCode = ServerMessageCode.StartGuidingProjectile;
      Mercenary = mercenary;
      Projectile = projectile;
    }

    public Mercenary Mercenary;
    public Projectile Projectile;
  }

  public class GameUpdate_MercenaryStopGuidingProjectile : GameUpdate
  {
    /// <summary>
    /// The stop update carries only the mercenary; the guided projectile is not repeated.
    /// </summary>
    public GameUpdate_MercenaryStopGuidingProjectile(Mercenary mercenary)
    {
      MessageCode = ServerMessageCode.StopGuidingProjectile;
      Mercenary = mercenary;
    }

    public Mercenary Mercenary;
  }

  /// <summary>
  /// Carries no payload; the message code alone is the whole update, as with
  /// GameUpdate_InitialItemsDeployed.
  /// </summary>
  public class GameUpdate_GameResume : GameUpdate
  {
    public GameUpdate_GameResume()
    {
      MessageCode = ServerMessageCode.GameResume;
    }
  }

  public class GameUpdate_MercenaryFlareStatusChange : GameUpdate
  {
    public GameUpdate_MercenaryFlareStatusChange(Mercenary mercenary, bool status)
    {
      MessageCode = ServerMessageCode.MercenaryFlareStatusChange;
      Mercenary = mercenary;
      Status = status;
    }

    public Mercenary Mercenary;
    public bool Status;
  }

  public class GameUpdate_DropAlertIn : GameUpdate
  {
    public GameUpdate_DropAlertIn(DropAlert dropAlert)
    {
      MessageCode = ServerMessageCode.DropAlertIn;
      DropAlert = dropAlert;
    }

    public DropAlert DropAlert;
  }

  public class GameUpdate_DropAlertOut : GameUpdate
  {
    public GameUpdate_DropAlertOut(DropAlert dropAlert)
    {
      MessageCode = ServerMessageCode.DropAlertOut;
      DropAlert = dropAlert;
    }

    public DropAlert DropAlert;
  }

  public class GameUpdate_CrateUpdate : GameUpdate
  {
    public GameUpdate_CrateUpdate(Crate crate)
    {
      MessageCode = ServerMessageCode.CrateUpdate;
      Crate = crate;
    }

    public Crate Crate;
  }

  public class GameUpdate_MercenaryGrounded : GameUpdate
  {
    public GameUpdate_MercenaryGrounded(Mercenary mercenary, bool grounded)
    {
      MessageCode = ServerMessageCode.MercenaryGrounded;
      Mercenary = mercenary;
      Grounded = grounded;
    }

    public Mercenary Mercenary;
    public bool Grounded;
  }

  public class GameUpdate_MercenaryEquipWeapon : GameUpdate
  {
    /// <summary>
    /// FromReserve and ToReserve are independent flags, so any of their four combinations can be
    /// sent.
    /// </summary>
    public GameUpdate_MercenaryEquipWeapon(Mercenary mercenary, Weapon weapon, bool fromReserve, bool toReserve)
    {
      MessageCode = ServerMessageCode.MercenaryEquipWeapon;
      Mercenary = mercenary;
      Weapon = weapon;
      FromReserve = fromReserve;
      ToReserve = toReserve;
    }

    public Mercenary Mercenary;
    public Weapon Weapon;
    public bool FromReserve;
    public bool ToReserve;
  }

  public class GameUpdate_EntityInteractionStart : GameUpdate
  {
    /// <summary>
    /// The constructor takes time second and the interacting entity third, unlike the field order
    /// below, so positional callers must keep that argument order.
    /// </summary>
    public GameUpdate_EntityInteractionStart(Entity entity, float time, Entity interactingEntity)
    {
      MessageCode = ServerMessageCode.EntityInteractionStart;
      Entity = entity;
      InteractingEntity = interactingEntity;
      Time = time;
    }

    public Entity Entity;
    public Entity InteractingEntity;
    public float Time;
  }

  public class GameUpdate_EntityInteractionStop : GameUpdate
  {
    public GameUpdate_EntityInteractionStop(Entity entity, Entity interactingEntity)
    {
      MessageCode = ServerMessageCode.EntityInteractionStop;
      Entity = entity;
      InteractingEntity = interactingEntity;
    }

    public Entity Entity;
    public Entity InteractingEntity;
  }

  public class GameUpdate_InitialItemsDeployed : GameUpdate
  {
    public GameUpdate_InitialItemsDeployed()
    {
      MessageCode = ServerMessageCode.InitialItemsDeployed;
    }
  }

  public class GameUpdate_EventStart : GameUpdate
  {
    /// <summary>
    /// GameUpdate_EventStart and GameUpdate_EventEnd share the same payload of a string id and an
    /// int weapon id; GameUpdate_EventWarning swaps the weapon id for a float Time.
    /// </summary>
    public GameUpdate_EventStart(string cmEventId, int weaponId)
    {
      MessageCode = ServerMessageCode.EventStart;
      CmEventId = cmEventId;
      WeaponId = weaponId;
    }

    public string CmEventId;
    public int WeaponId;
  }

  public class GameUpdate_EventEnd : GameUpdate
  {
    public GameUpdate_EventEnd(string cmEventId, int weaponId)
    {
      MessageCode = ServerMessageCode.EventEnd;
      CmEventId = cmEventId;
      WeaponId = weaponId;
    }

    public string CmEventId;
    public int WeaponId;
  }

  public class GameUpdate_EventWarning : GameUpdate
  {
    public GameUpdate_EventWarning(string cmEventId, float time)
    {
      MessageCode = ServerMessageCode.EventWarning;
      CmEventId = cmEventId;
      Time = time;
    }

    public string CmEventId;
    public float Time;
  }

  public class GameUpdate_QuestEvent : GameUpdate
  {
    /// <summary>
    /// When cmId and weaponIsSpecial are omitted, CmId stays null and WeaponIsSpecial stays false.
    /// </summary>
    public GameUpdate_QuestEvent(Mercenary mercenary, QuestEventType type, string cmId = null, bool weaponIsSpecial = false)
    {
      MessageCode = ServerMessageCode.QuestEvent;
      Mercenary = mercenary;
      Type = type;
      CmId = cmId;
      WeaponIsSpecial = weaponIsSpecial;
    }

    public Mercenary Mercenary;
    public QuestEventType Type;
    public string CmId;
    public bool WeaponIsSpecial;
  }

  public class GameUpdate_EventVoteStart : GameUpdate
  {
    /// <summary>
    /// The two mercenaries sit in fixed slots 0 and 1.
    /// </summary>
    public GameUpdate_EventVoteStart(Mercenary mercenary0, Mercenary mercenary1)
    {
      MessageCode = ServerMessageCode.EventVoteStart;
      Mercenary0 = mercenary0;
      Mercenary1 = mercenary1;
    }

    public Mercenary Mercenary0;
    public Mercenary Mercenary1;
  }

  public class GameUpdate_EventVoteEnd : GameUpdate
  {
    public GameUpdate_EventVoteEnd(Mercenary mercenary)
    {
      MessageCode = ServerMessageCode.EventVoteEnd;
      Mercenary = mercenary;
    }

    public Mercenary Mercenary;
  }

  public class GameUpdate_EventVoteCount : GameUpdate
  {
    /// <summary>
    /// Holds two independent int counts, one for slot 0 and one for slot 1.
    /// </summary>
    public GameUpdate_EventVoteCount(int count0, int count1)
    {
      MessageCode = ServerMessageCode.EventVoteCount;
      Count0 = count0;
      Count1 = count1;
    }

    public int Count0;
    public int Count1;
  }
}
