/*
 * Quest list answer carrying the user's quests, quest reward points and target reward points.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class QuestUserResponse : WebServiceResponseData
	{
		public QuestData[] Quests;
		public uint QuestRewardPoints;
		public uint TargetRewardPoints;
	}
}
