using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMArena
	{
		#region Member variables
		
		[DataMember]
		public string Id; // owner
		[DataMember]
		public int Index; // bushido rank required to play
		[DataMember]
		public int Medals; // bushido medals won for each win
		[DataMember]
		public int Handicap; // bushido medals that user's mercenary starts behind
		[DataMember]
		public int Tolerance; // difference between user's bushido medals and highest start allowed
		[DataMember]
		public int Downgrade; // bushido medals lost after a loss

		[DataMember]
		public string PrefabId; // minimap graphics prefab id
		[DataMember]
		public string NameLocaleId; // name of the map

		[DataMember]
		public string SupplySceneId; // game map scene id
		[DataMember]
		public string SupplyMapPath; // game map file path
		
		[DataMember]
		public string SurvivalSceneId; // game map scene id
		[DataMember]
		public string SurvivalMapPath; // game map file path
		
		// Supply specific
		[DataMember]
		public int SupplyTeamCount;
		[DataMember]
		public int SupplyTeamSize;
		
		// Survival specific
		[DataMember]
		public int SurvivalCrateCount;
		[DataMember]
		public int SurvivalTeamCount;
		[DataMember]
		public int SurvivalTeamSize;
		[DataMember]
		public string SurvivalShrinkType;
		[DataMember]
		public string[] SurvivalShrinkIds; // Shrinking sequence for survival
		/// <summary>
		/// Not a data member, so it is never serialized; it stays null until Init fills it from
		/// SurvivalShrinkIds.
		/// </summary>
		public CMShrink[] SurvivalShrinks;
		
		[DataMember]
		public float SpawnTime; // Time after which player is fired from spawn location

		[DataMember]
		public string[] StartingPosition; // Collection of possible starting positions for player
		[DataMember]
		public string[] TargetPositions; // Target positions to be used in survival
		
		#endregion

		#region Initialization

		/// <summary>
		/// Resolves shrinks in the same order as SurvivalShrinkIds, so index i in both arrays
		/// refers to the same shrink. A null SurvivalShrinkIds throws here. An id that
		/// GetShrinkById cannot match leaves whatever that call returns in the slot.
		/// </summary>
		public void Init(ConfigModel configModel)
		{
			int total = this.SurvivalShrinkIds.Length;
			this.SurvivalShrinks = new CMShrink[total];
			
			for (int i = 0; i < total; i++) 
			{
				this.SurvivalShrinks[i] = configModel.GetShrinkById(this.SurvivalShrinkIds[i]);
			}
		}
		
		#endregion
	}
}
