/*
 * Holds one weapon's settings as data-contract fields and resolves its id strings into linked
 * rarity, projectile and effect objects. Init fills these links from the ConfigModel using the
 * base lookups. ApplyLevelModifierReferences must run after Init, because it only revisits links
 * that Init set. For each one, it swaps in the mercenary-level variant when the model returns a
 * different object. Clone gives a shallow copy that shares arrays and linked objects with its
 * source.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config;

[Serializable]
[DataContract]
public class CMWeapon
{
	[DataMember]
	public string Id;

	[DataMember]
	public string Type;

	[DataMember]
	public string RarityId;

	[DataMember]
	public int Calibre;

	[DataMember]
	public float WalkSpeedMultiplier;

	[DataMember]
	public string PrefabId;

	[DataMember]
	public string NameLocaleId;

	[DataMember]
	public float ColliderRadius;

	[DataMember]
	public float ColliderHeight;

	[DataMember]
	public bool CollideWithTiles;

	[DataMember]
	public float Health;

	[DataMember]
	public float Duration;

	[DataMember]
	public float MeleeInterval;

	[DataMember]
	public float MeleeRange;

	[DataMember]
	public float MeleeVerticalRange;

	[DataMember]
	public float MeleeStartAngle;

	[DataMember]
	public float MeleeEndAngle;

	[DataMember]
	public bool Wielded;

	[DataMember]
	public bool Shield;

	[DataMember]
	public bool Hidden;

	[DataMember]
	public bool CanDeployOnWater;

	[DataMember]
	public float Homing;

	[DataMember]
	public float Speed;

	[DataMember]
	public float Energy;

	[DataMember]
	public float EnergyRecovery;

	[DataMember]
	public int Projectiles;

	[DataMember]
	public float ReloadDuration;

	[DataMember]
	public float FiringDuration;

	[DataMember]
	public float[] FireDelay;

	[DataMember]
	public float Angle;

	[DataMember]
	public float RandomiseAngle;

	[DataMember]
	public float AutoaimRadius;

	[DataMember]
	public bool ForwardFire;

	[DataMember]
	public float MinRadius;

	[DataMember]
	public float MaxRadius;

	[DataMember]
	public float[] ProjectileOffset;

	[DataMember]
	public string ProjectileId;

	[DataMember]
	public string ExpireEffectId;

	[DataMember]
	public string OwnerEffectId;

	[DataMember]
	public string TeamEffectId;

	[DataMember]
	public string EnemyEffectId;

	[DataMember]
	public string TriggerEffectId;

	[DataMember]
	public string MuzzleFlashPrefabId;

	[DataMember]
	public float ShakeAmount;

	[DataMember]
	public string[] TriggerAudioIds;

	[DataMember]
	public string Handedness;

	[DataMember]
	public int SpecialAnimatorType;

	[DataMember]
	public float ZoomAmount;

	[DataMember]
	public float AimOffsetRatio;

	[DataMember]
	public string WeaponClass;

	[DataMember]
	public string WeaponLocator;

	[DataMember]
	public int InitialAmmo;

	[DataMember]
	public bool IsEvent;

	/// <summary>
	/// Guards ApplyLevelModifierReferences so it runs at most once per instance. MemberwiseClone
	/// copies this flag, so a clone taken after applying skips its own apply.
	/// </summary>
	private bool appliedLevelModifierReferences;

	public bool HasWeaponRarity => WeaponRarity != null;

	/// <summary>
	/// Set only by Init, and stays null when RarityId is null or empty.
	/// </summary>
	public CMWeaponRarity WeaponRarity { get; private set; }

	public bool HasProjectile => Projectile != null;

	/// <summary>
	/// Unlike the rarity, this link may later be replaced by ApplyLevelModifierReferences with a
	/// level-specific projectile.
	/// </summary>
	public CMProjectile Projectile { get; private set; }

	public bool HasExpireEffect => ExpireEffect != null;

	public CMEffect ExpireEffect { get; private set; }

	public bool HasOwnerEffect => OwnerEffect != null;

	public CMEffect OwnerEffect { get; private set; }

	public bool HasTeamEffect => TeamEffect != null;

	public CMEffect TeamEffect { get; private set; }

	public bool HasEnemyEffect => EnemyEffect != null;

	public CMEffect EnemyEffect { get; private set; }

	public bool HasTriggerEffect => TriggerEffect != null;

	public CMEffect TriggerEffect { get; private set; }

	/// <summary>
	/// Each link is looked up only when its id is non-empty, so an empty id leaves the property
	/// null and its Has flag false. Calling Init again reassigns every link that has an id, which
	/// replaces any level variants set earlier.
	/// </summary>
	public void Init(ConfigModel configModel)
	{
		if (!string.IsNullOrEmpty(RarityId))
		{
			WeaponRarity = configModel.GetWeaponRarityById(RarityId);
		}
		if (!string.IsNullOrEmpty(ProjectileId))
		{
			Projectile = configModel.GetProjectileById(ProjectileId);
		}
		if (!string.IsNullOrEmpty(ExpireEffectId))
		{
			ExpireEffect = configModel.GetEffectById(ExpireEffectId);
		}
		if (!string.IsNullOrEmpty(OwnerEffectId))
		{
			OwnerEffect = configModel.GetEffectById(OwnerEffectId);
		}
		if (!string.IsNullOrEmpty(TeamEffectId))
		{
			TeamEffect = configModel.GetEffectById(TeamEffectId);
		}
		if (!string.IsNullOrEmpty(EnemyEffectId))
		{
			EnemyEffect = configModel.GetEffectById(EnemyEffectId);
		}
		if (!string.IsNullOrEmpty(TriggerEffectId))
		{
			TriggerEffect = configModel.GetEffectById(TriggerEffectId);
		}
	}

	public CMWeapon Clone()
	{
		// MemberwiseClone is shallow: FireDelay, ProjectileOffset, TriggerAudioIds and the linked
		// objects stay shared with the original, so changes to their contents show in both.
		return MemberwiseClone() as CMWeapon;
	}

	/// <summary>
	/// The rarity link is never revisited here.
	/// </summary>
	public void ApplyLevelModifierReferences(ConfigModel configModel, uint mercenaryLevel)
	{
		// The flag is set before any lookup, so if a lookup throws, this instance will not retry.
		if (appliedLevelModifierReferences)
		{
			return;
		}
		appliedLevelModifierReferences = true;
		// Only links that Init resolved are checked, so an id with no base entry gets no level
		// variant. With ProjectileId "p" and level 3: if the level lookup returns the object
		// already held, nothing changes. If it returns another object, that object is stored and
		// its own level references are applied. If it returns null, the base projectile is kept.
		if (HasProjectile)
		{
			CMProjectile levelProjectile = configModel.GetProjectileById(ProjectileId, mercenaryLevel);
			if (levelProjectile != null && levelProjectile != Projectile)
			{
				Projectile = levelProjectile;
				// The recursive call is made only for a newly swapped-in object, never for the
				// base one.
				Projectile.ApplyLevelModifierReferences(configModel, mercenaryLevel);
			}
		}
		// Each effect below follows the same swap-and-recurse pattern as the projectile.
		if (HasExpireEffect)
		{
			CMEffect levelExpireEffect = configModel.GetEffectById(ExpireEffectId, mercenaryLevel);
			if (levelExpireEffect != null && levelExpireEffect != ExpireEffect)
			{
				ExpireEffect = levelExpireEffect;
				ExpireEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
			}
		}
		if (HasOwnerEffect)
		{
			CMEffect levelOwnerEffect = configModel.GetEffectById(OwnerEffectId, mercenaryLevel);
			if (levelOwnerEffect != null && levelOwnerEffect != OwnerEffect)
			{
				OwnerEffect = levelOwnerEffect;
				OwnerEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
			}
		}
		if (HasTeamEffect)
		{
			CMEffect levelTeamEffect = configModel.GetEffectById(TeamEffectId, mercenaryLevel);
			if (levelTeamEffect != null && levelTeamEffect != TeamEffect)
			{
				TeamEffect = levelTeamEffect;
				TeamEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
			}
		}
		if (HasEnemyEffect)
		{
			CMEffect levelEnemyEffect = configModel.GetEffectById(EnemyEffectId, mercenaryLevel);
			if (levelEnemyEffect != null && levelEnemyEffect != EnemyEffect)
			{
				EnemyEffect = levelEnemyEffect;
				EnemyEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
			}
		}
		if (HasTriggerEffect)
		{
			CMEffect levelTriggerEffect = configModel.GetEffectById(TriggerEffectId, mercenaryLevel);
			if (levelTriggerEffect != null && levelTriggerEffect != TriggerEffect)
			{
				TriggerEffect = levelTriggerEffect;
				TriggerEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
			}
		}
	}
}
