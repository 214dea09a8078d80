using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// Answer of reward/force/cost: what opening the reward now costs in hard currency.
	/// </summary>
	[Serializable]
	public class RewardForceCostResponse : WebServiceResponseData
	{
		/// <summary>
		/// The server's price; Reward.ForceHardCurrencyCost works out a similar cost on the client.
		/// </summary>
		public uint RewardId;
		public uint HardCurrencyCost;
	}
}
