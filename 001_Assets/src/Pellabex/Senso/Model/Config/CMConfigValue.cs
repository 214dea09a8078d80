/*
 * A single record of global gameplay numbers: survival shrink damage and timing, the supply drop
 * interval, network payload limits, respawn and game-end times, bot timing, countdowns, observer
 * limits for beamed games, crate energy and chances, parachute heights and speeds, maximum game
 * times, the item chance on death, the starter weapon id and a tutorial spawn distance.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMConfigValue
	{
		#region Member variables
		
		// Inspector properties
		[DataMember]
		public string Id;
		[DataMember]
		public float SurvivalShrinkDamage;
		[DataMember]
		public float SurvivalShrinkWarningTime;
		[DataMember]
		public float SurvivalShrinkDamageInterval;
		[DataMember]
		public float SupplyDropInterval;
		/// <summary>
		/// Reliable and unreliable payload limits are separate values; nothing here relates one to
		/// the other.
		/// </summary>
		[DataMember]
		public int MaxUnreliablePayloadSize;
		[DataMember]
		public int MaxReliablePayloadSize;
		[DataMember]
		public float RespawnTime;
		[DataMember]
		public float SurvivalGameEndTime;
		[DataMember]
		public int MaxItemsPerEntity;
		[DataMember]
		public float TimeBeforeAddingBots;
		[DataMember]
		public float TimeBetweenBots;
		[DataMember]
		public int GameStartCountdown;
		[DataMember]
		public int BeamedGameStartCountdown;
		[DataMember]
		public int MinObserverCountForBeamedGame;
		[DataMember]
		public int MaxObserverCountForBeamedGame;
		[DataMember]
		public int BeginCountdown;
		[DataMember]
		public int TileRegeneration; 
		[DataMember]
		public float SpawnInvulnerability;
		[DataMember]
		public int CrateEnergy;
		[DataMember]
		public int SpecialCrateEnergy;
		/// <summary>
		/// Chance fields are ints while the timing fields are floats; this class does not define
		/// their scale.
		/// </summary>
		[DataMember]
		public int CrateFlareChance;
		[DataMember]
		public int CrateGoldChance;
		[DataMember]
		public int SpecialCrateDoubleLootChance;
		[DataMember]
		public float ParachuteDeploymentHeight;
		[DataMember]
		public float ParachuteGroundHeight;
		[DataMember]
		public float ParachuteFallSpeed;
		[DataMember]
		public float ParachuteFallSpeedFast;
		[DataMember]
		public float ParachuteHorizontalSpeed;
		[DataMember]
		public int SurvivalMaxGameTime;
		[DataMember]
		public int SupplyMaxGameTime;
		[DataMember]
		public int ItemChanceOnDeath;
		/// <summary>
		/// Kept as a raw id; unlike the ids in CMClass, no weapon reference is resolved here.
		/// </summary>
		[DataMember]
		public string StarterWeapon;
		[DataMember]
		public float TutorialMinEnemySpawnDistance;

		#endregion

		#region Initialization

		/// <summary>
		/// Nothing is resolved, so every field is used exactly as deserialized.
		/// </summary>
		public void Init(ConfigModel configModel)
		{
			
		}
		
		#endregion
	}
}
