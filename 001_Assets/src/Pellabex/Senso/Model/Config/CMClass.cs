/*
 * Describes one class from config: identity, rarity, visuals, collider, movement, health, weapon
 * and tutorial numbers as serialized fields, plus object references resolved from their ids. Init
 * runs first and turns RarityId, the two effect ids and the two weapon ids into references through
 * the ConfigModel; an empty id leaves that reference null. ApplyLevelModifierReferences then
 * replaces the effect and weapon references with the ones the ConfigModel returns for a mercenary
 * level, and hands the level on to them, once per instance. Clone makes a shallow copy whose
 * references can then be replaced independently.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	#region CMClass

	[Serializable]
	[DataContract]
	public class CMClass
	{
		#region Member variables

		// Inspector properties

		[DataMember]
		public string Id; // owner 
		[DataMember]
		public int Index;
		[DataMember]
		public string RarityId;
		[DataMember]
		public int MinArenaIndex; // minimum arena index to grant times available
		[DataMember]
		public bool IsMystery;
		[DataMember]
		public bool Initial;
		[DataMember]
		public string PrefabId;
		[DataMember]
		public float UICameraSize;
		[DataMember]
		public string PortraitId;
		[DataMember]
		public string NameLocaleId;
		[DataMember]
		public string DamageEffectId;
		[DataMember]
		public string SpecialDamageEffectId;
		[DataMember]
		public float ColliderRadius;
		[DataMember]
		public float ColliderHeight;
		// Movement
		[DataMember]
		public float ForwardInterpolationFactor;
		[DataMember]
		public float ForwardSpeed;
		[DataMember]
		public float BackwardInterpolationFactor;
		[DataMember]
		public float BackwardSpeed;
		[DataMember]
		public float ForwardRotationSpeed;
		[DataMember]
		public float BackwardRotationSpeed;
		// Health
		[DataMember]
		public float Energy;
		[DataMember]
		public float Armor;
		[DataMember]
		public float EnergyRecovery;
		[DataMember]
		public float EnergyRecoveryRate; // amount of energy recovered per tick
		[DataMember]
		public float Hazard;
		[DataMember]
		public float FireRevealTime;
		[DataMember]
		public float DamageRevealTime;
		// Weapon
		[DataMember]
		public float WeaponEnergy;
		[DataMember]
		public float WeaponEnergyRecovery;
		[DataMember]
		public float SpecialWeaponEnergyHitRecovery;
		// Cover
		[DataMember]
		public int CoverVisibility;
		// Equipment
		[DataMember]
		public string WeaponId;
		[DataMember]
		public string SpecialWeaponId;
		// Ui
		[DataMember]
		public string Handedness;
		// Tutorial
		[DataMember]
		public float WaterMultiplier;
		[DataMember]
		public float AutoaimChargeTime;

		#endregion
		#region Member variables
		
		/// <summary>
		/// Null until Init resolves RarityId. Each Has… property below reports whether its lookup
		/// produced a reference.
		/// </summary>
		public CMClassRarity ClassRarity { get; private set; }
		public bool HasClassRarity => this.ClassRarity != null;
		
		public CMEffect DamageEffect { get; private set; }
		public bool HasDamageEffect => this.DamageEffect != null;
		public CMEffect SpecialDamageEffect { get; private set; }
		public bool HasSpecialDamageEffect => this.SpecialDamageEffect != null;

		public CMWeapon Weapon { get; private set; }
		public bool HasWeapon => this.Weapon != null;
		public CMWeapon SpecialWeapon { get; private set; }
		public bool HasSpecialWeapon => this.SpecialWeapon != null;

		/// <summary>
		/// Set on the first ApplyLevelModifierReferences call. Any later call returns at once, even
		/// with a different mercenaryLevel.
		/// </summary>
		private bool appliedLevelModifierReferences;
		
		#endregion

		#region Initialization

		// Initialization based on basic reference ids
		public void Init(ConfigModel configModel)
		{
			// A null or empty id skips the lookup, so the reference stays null and its Has…
			// property stays false.
			if (!string.IsNullOrEmpty(this.RarityId))
			{
				this.ClassRarity = configModel.GetClassRarityById(this.RarityId);
			}
			
			if (!string.IsNullOrEmpty(this.DamageEffectId))
			{
				this.DamageEffect = configModel.GetEffectById(DamageEffectId);
			}
			
			if (!string.IsNullOrEmpty(this.SpecialDamageEffectId))
			{
				this.SpecialDamageEffect = configModel.GetEffectById(SpecialDamageEffectId);
			}
			
			if (!string.IsNullOrEmpty(this.WeaponId))
			{
				this.Weapon = configModel.GetWeaponById(WeaponId);
			}
			
			if (!string.IsNullOrEmpty(this.SpecialWeaponId))
			{
				this.SpecialWeapon = configModel.GetWeaponById(SpecialWeaponId);
			}

		}

		public CMClass Clone()
		{
			// The copy shares arrays and referenced objects and also copies
			// appliedLevelModifierReferences. A clone taken after levels were applied will
			// therefore skip ApplyLevelModifierReferences.
			return this.MemberwiseClone() as CMClass;
		}

		#endregion
		#region Dynamic component initialization

		public void ApplyLevelModifierReferences(ConfigModel configModel, uint mercenaryLevel)
		{
			// After the first call, the references are fixed for this instance; a different level
			// needs a separate instance, for example a Clone taken before the call.
			if (this.appliedLevelModifierReferences == true)
			{
				return;
			}
			
			this.appliedLevelModifierReferences = true;
			
			// damage effects and stuff
			if (this.HasDamageEffect == true)
			{
				// Only an effect that Init already resolved is looked up again with the level. If
				// the ConfigModel returns null or the same object, the Init reference stays and no
				// recursion happens.
				CMEffect damageEffect = configModel.GetEffectById(this.DamageEffectId, mercenaryLevel);
				
				if (damageEffect != null && damageEffect != DamageEffect)
				{
					DamageEffect = damageEffect;
					// The new effect applies the same level to its own explosion and deploy
					// weapon. Its own flag stops repeated work if other objects share it.
					this.DamageEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
				}
			}
			
			if (this.HasSpecialDamageEffect == true)
			{
				CMEffect damageEffect = configModel.GetEffectById(this.SpecialDamageEffectId, mercenaryLevel);
				
				if (damageEffect != null && damageEffect != SpecialDamageEffect)
				{
					SpecialDamageEffect = damageEffect;
					this.SpecialDamageEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
				}
			}
			
			// weapons
			if (this.HasWeapon == true)
			{
				// Weapons follow the same pattern: re-lookup by level, and replace and recurse
				// only on a different, non-null result.
				CMWeapon weapon = configModel.GetWeaponById(this.WeaponId, mercenaryLevel);
				
				if (weapon != null && weapon != this.Weapon)
				{
					this.Weapon = weapon;
					this.Weapon.ApplyLevelModifierReferences(configModel, mercenaryLevel);
				}
			}
			
			if (this.HasSpecialWeapon == true)
			{
				CMWeapon weapon = configModel.GetWeaponById(this.SpecialWeaponId, mercenaryLevel);
				
				if (weapon != null && weapon != SpecialWeapon)
				{
					SpecialWeapon = weapon;
					this.SpecialWeapon.ApplyLevelModifierReferences(configModel, mercenaryLevel);
				}
			}
		}		
		#endregion
	}

	#endregion
}
