/*
 * Serializable quest description and state: reward amounts, required class, weapon, item and crate
 * filters as arrays, goal and progress counters, and skip-cost settings. Dates are carried as
 * strings, and crate types are ints while the other requirement lists are strings.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class QuestData
	{
		public uint QuestId;
		public string QuestDifficulty;
		public int GameMode;
		public bool Skippable;
		public string TitleLocaleId;
		public string ProgressLocaleId;
		public string InfoLocaleId;
		public string Icon;
		public string Type;
		public uint QuestPoints;
		public uint SoftCurrency;
		public uint HardCurrency;
		public string RewardId;
		public string[] RequiredClassIds;
		public string[] RequiredWeaponIds;
		public string[] RequiredItemIds;
		public string[] RequiredCrateIds;
		public string[] RequiredItemTypes;
		public int[] RequiredCrateTypes;
		public uint Goals;
		public uint Progression;
		public string SkipTimeoutEndDate;
		public float SkipCostFactor;
		public uint SkipMinimumCost;
		public string CooldownEndDate;
		public string CreationDate;
	}

}
