/*
 * Describes an effect that CMClass uses as a damage effect: heal, damage and status values, tile
 * destruction, an optional special action string, and an explosion and a deployable weapon
 * resolved from ids. Init resolves ExplosionId and DeployWeaponId through the ConfigModel and
 * records Damage as OriginalDamage. ApplyLevelModifierReferences then, once per instance, replaces
 * those references with level-specific ones and passes the level on to them. Clone makes a shallow
 * copy that also carries the applied flag and OriginalDamage.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMEffect
	{
		#region Member variables
		
		// Inspector properties
		[DataMember]
		public string Id;
		[DataMember]
		public string PrefabId;
		[DataMember]
		public float Heal;
		[DataMember]
		public float Damage;
		[DataMember]
		public float Confusion;
		[DataMember]
		public float Stun;
		[DataMember]
		public float Anchor;
		[DataMember]
		public bool HideOwnerPrefab;
		[DataMember]
		public float FixedForwardSpeed;
		[DataMember]
		public float SpecialCharge;
		[DataMember]
		public bool DestroyTiles;
		[DataMember]
		public string ExplosionId;
		[DataMember]
		public string DeployWeaponId;
		[DataMember]
		public string SpecialAction; // Keep it string to make transitions easier
		/// <summary>
		/// Snapshot of Damage taken in Init. Later changes to Damage leave it at the loaded value.
		/// </summary>
		public float OriginalDamage { get; private set; }

		#endregion
		#region Member variables

		public CMExplosion Explosion { get; private set; }
		public bool HasExplosion => this.Explosion != null;
		public CMWeapon DeployWeapon { get; private set; }
		public bool HasDeployWeapon => this.DeployWeapon != null;

		/// <summary>
		/// True for any non-empty string; the value is not checked here.
		/// </summary>
		public bool HasSpecialAction => !string.IsNullOrEmpty(this.SpecialAction);

		/// <summary>
		/// Set on the first ApplyLevelModifierReferences call, so later calls, even for another
		/// level, return at once.
		/// </summary>
		private bool appliedLevelModifierReferences;
		
		#endregion

		#region Initialization

		public void Init(ConfigModel configModel)
		{
			// Explosion update
			if (!string.IsNullOrEmpty(this.ExplosionId))
			{
				this.Explosion = configModel.GetExplosionById(this.ExplosionId);
			}
			
			if (!string.IsNullOrEmpty(this.DeployWeaponId))
			{
				this.DeployWeapon = configModel.GetWeaponById(this.DeployWeaponId);
			}

			// Taken after the lookups; calling Init again would reset it to the current Damage.
			this.OriginalDamage = this.Damage;
		}

		public CMEffect Clone()
		{
			return this.MemberwiseClone() as CMEffect;
		}
		#endregion

		#region Dynamic component initialization

		public void ApplyLevelModifierReferences(ConfigModel configModel, uint mercenaryLevel)
		{
			if (this.appliedLevelModifierReferences == true)
			{
				return;
			}
			
			this.appliedLevelModifierReferences = true;
			
			// explosion and deployed weapon
			if (this.HasExplosion == true)
			{
				// Only an explosion that Init resolved is looked up again. A null or identical
				// result keeps the Init reference and skips recursion.
				CMExplosion explosion = configModel.GetExplosionById(this.ExplosionId, mercenaryLevel);
				
				if (explosion != null && explosion != this.Explosion)
				{
					this.Explosion = explosion;
					this.Explosion.ApplyLevelModifierReferences(configModel, mercenaryLevel);
				}
			}
			
			if (this.HasDeployWeapon == true)
			{
				// The deploy weapon follows the same replace-and-recurse rule as the explosion.
				CMWeapon deployWeapon = configModel.GetWeaponById(this.DeployWeaponId, mercenaryLevel);
				
				if (deployWeapon != null && deployWeapon != DeployWeapon)
				{
					DeployWeapon = deployWeapon;
					this.DeployWeapon.ApplyLevelModifierReferences(configModel, mercenaryLevel);
				}
			}
		}
		
		#endregion
	}
}
