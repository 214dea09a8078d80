/*
 * Data-contract record of tuning numbers for one bot behaviour profile: collection, pursuit, hide
 * and crate bonuses, a cowardice trigger, randomness, attack and precision values, and min/max
 * ranges for firing time, firing pause and wandering. Init does nothing, so all values are used as
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMBotProfile
	{
		#region Member variables
	
		[DataMember]
		public string Id;
		[DataMember]
		public bool UseInGame;
		[DataMember]
		public int SpawnChance;
		[DataMember]
		public float EmptyWeaponCollectBonus;
		[DataMember]
		public float WeaponCollectBonus;
		[DataMember]
		public float AmmoCollectBonus;
		[DataMember]
		public float SupplyCollectBonus;
		[DataMember]
		public float BatteryCollectBonus;
		[DataMember]
		public float EnemyPursueBonus;
		[DataMember]
		public float HideBonus;
		[DataMember]
		public float CrateDestroyBonus;
		[DataMember]
		public float CowardiceTrigger;
		[DataMember]
		public float Randomness;
		[DataMember]
		public float AmmoAttackChanceRatio;
		[DataMember]
		public float Precision;
		[DataMember]
		public float PrecisionAwareness;
		/// <summary>
		/// Each Min/Max pair forms a range. Nothing in this class enforces Min ≤ Max, so the data
		/// must keep that order.
		/// </summary>
		[DataMember]
		public float MinFiringTime;
		[DataMember]
		public float MaxFiringTime;
		[DataMember]
		public float MinFiringPause;
		[DataMember]
		public float MaxFiringPause;
		[DataMember]
		public float MinWanderingTime;
		[DataMember]
		public float MaxWanderingTime;
		[DataMember]
		public float WanderChance;
	
		#endregion

		#region Initialization

		public void Init(ConfigModel configModel)
		{
			
		}
	
		#endregion
	}
}
