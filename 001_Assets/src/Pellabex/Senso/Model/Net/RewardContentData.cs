/*
 * Serializable reward payout: soft and hard currency plus per-mercenary XP entries.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class RewardContentData
	{
		public uint SoftCurrency;
		public uint HardCurrency;
		public RewardMercenaryData[] Mercenaries;
	}
}
