using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// Answer of reward/force: the reward was opened for hard currency; what it held, the user's and mercenaries' updated values.
	/// </summary>
	[Serializable]
	public class RewardForceResponse : WebServiceResponseData
	{
		public uint RewardId;
		public uint HardCurrencyCost;
		/// <summary>
		/// The values after the hard currency was spent, to apply to the user and the mercenaries.
		/// </summary>
		public UserUpdateData UserUpdateData;
		public MercenaryData[] MercenaryUpdateData;
		public RewardContentData RewardContentData;
	}
}
