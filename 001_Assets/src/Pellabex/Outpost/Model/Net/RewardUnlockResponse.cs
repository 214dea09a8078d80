using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// Answer of reward/unlock: the reward with its unlock end date set.
	/// </summary>
	[Serializable]
	public class RewardUnlockResponse : WebServiceResponseData
	{
		/// <summary>
		/// Read its UnlockEndDate through Reward.ParseUnlockEndDate; an empty date leaves the crate
		/// locked.
		/// </summary>
		public RewardData Reward;
	}
}
