using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// Answer of reward/open: the reward was opened; the user's and mercenaries' updated values, and the next free reward
	/// when opening a free one grants it; what it held.
	/// </summary>
	[Serializable]
	public class RewardOpenResponse : WebServiceResponseData
	{
		public uint RewardId;
		public UserUpdateData UserUpdateData;
		public MercenaryData[] MercenaryUpdateData;
		/// <summary>
		/// Filled only when opening a free crate grants the next free one.
		/// </summary>
		public RewardData FreeReward;
		public RewardContentData RewardContentData;
	}
}
