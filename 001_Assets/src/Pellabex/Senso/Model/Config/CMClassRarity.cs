/*
 * Per-rarity tables and guild values. UserMercenary reads the LevelXp thresholds at Level - 1 and
 * Level to compute progress, and reads UpgradeSoftCurrencyCost at Level - 1. Init does nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	#region CMClassRarity

	[Serializable]
	[DataContract]
	public class CMClassRarity
	{
		#region Member variables
		
		[DataMember]
		public string Id;
		[DataMember]
		public string NameLocaleId;
		[DataMember]
		public int[] LevelXp;
		[DataMember]
		public int[] UpgradeSoftCurrencyCost;
		[DataMember]
		public int[] UpgradeUserXpIncrement;
		[DataMember]
		public int GuildRequestXp;
		[DataMember]
		public int GuildDonationSoftCurrency;
		[DataMember]
		public int GuildDonationXp;
		[DataMember]
		public string RarityColor;

		#endregion

		#region Methods
		
		public void Init(ConfigModel configModel)
		{
			
		}

		#endregion
	}
	#endregion
}
