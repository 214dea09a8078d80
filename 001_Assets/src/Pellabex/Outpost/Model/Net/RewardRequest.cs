using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// Body of the reward/unlock, reward/force/cost, reward/force and reward/open requests: the user's reward (crate) id.
	/// </summary>
	[Serializable]
	public class RewardRequest : WebServiceRequestData
	{
		public uint RewardId;

		/// <summary>
		/// rewardId is the user's crate id (Reward.Id, a uint), not the config RewardId string.
		/// </summary>
		public RewardRequest(uint rewardId)
		{
			RewardId = rewardId;
		}
	}
}
