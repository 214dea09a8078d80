/*
 * Serializable XP grant for one mercenary class, flagged when the mercenary is new.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class RewardMercenaryData
	{
		public string ClassId;
		public uint Xp;
		public bool IsNew;
	}
}
