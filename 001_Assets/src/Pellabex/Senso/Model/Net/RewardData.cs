/*
 * Serializable reward entry with numeric id, reward id, type, unlock end date string and user
 * level.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class RewardData
	{
		public uint Id;
		public string RewardId;
		public string Type;
		public string UnlockEndDate;
		public uint UserLevel;
	}
}
