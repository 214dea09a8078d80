/*
 * Reply to a quest claim, carrying the quest reward points, the new quests, the user and mercenary
 * updates and the reward payloads. HasContractReward and HasRewards are sent alongside those
 * payloads.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	public class QuestClaimResponse : WebServiceResponseData
	{
		public uint QuestRewardPoints;
		public QuestData[] Quests;
		public UserUpdateData UserUpdateData;
		public MercenaryData[] Mercenaries;
		public RewardContentData ContractReward;
		public bool HasContractReward;
		public RewardContentData[] RewardsData;
		public string[] RewardIds;
		public bool HasRewards;
	}
}
