/*
 * Data-contract rule for bots: ranges of user and mercenary medals and levels, plus the lists of
 * class ids and bot profile ids that belong to the rule.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMBot
	{
		#region Member variables
		
		// Inspector properties
		[DataMember]
		public string Id;
		[DataMember]
		public int MinUserMedals;
		[DataMember]
		public int MaxUserMedals;
		[DataMember]
		public int MinUserLevel;
		[DataMember]
		public int MaxUserLevel;
		[DataMember]
		public int MinMercenaryLevel;
		[DataMember]
		public int MaxMercenaryLevel;
		[DataMember]
		public int MinMercenaryMedals;
		[DataMember]
		public int MaxMercenaryMedals;
		
		[DataMember]
		public string[] ClassId;
		[DataMember]
		public string[] BotProfile;
		
		#endregion

		#region Initialization

		public void Init(ConfigModel configModel)
		{
			// In the data, -1 marks no upper medal bound. Init swaps it for Int32.MaxValue - 1, so
			// any later comparison sees a very large limit instead of -1.
			if (this.MaxUserMedals == -1)
			{
				this.MaxUserMedals = Int32.MaxValue - 1;
			}
		}
		#endregion
	}
}
