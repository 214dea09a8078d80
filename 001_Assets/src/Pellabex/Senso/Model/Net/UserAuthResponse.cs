/*
 * Serializable result of an auth request: an Auth flag, identity fields including id, uid and
 * token, currency balances, rank and progress values, tutorial and reward state, and the user's
 * mercenaries and rewards as arrays.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserAuthResponse : WebServiceResponseData
	{
		public bool Auth;
		public uint Id;
		public string Uid;
		public string Token;
		
		public string PublicId;
		public string Name;
		public uint SoftCurrency;
		public uint HardCurrency;

		public string PlatformUserId;
		public string PlatformUserName;
		public uint Xp;
		public uint Level;
		public uint Elo;
		public uint ArenaIndex;

		public bool TutorialComplete;

		public uint VictoryRewardPoints;
		public string VictoryRewardDate;
		
		public uint QuestRewardPoints;

		public uint Medals;
		public uint Games;

		public MercenaryData[] Mercenaries;
		public RewardData[] Rewards;
	}
}
