/*
 * Turns a backend QuestData into a Quest: empty arrays stand in for missing requirement arrays,
 * and NONE and DateTime.MinValue stand in for an unreadable type and unreadable dates. After it is
 * built, only UpdateProgress changes the quest. The time-based members (remaining times, skip
 * cost) are worked out again on each read against DateUtils.UtcNowWithServerOffset. They therefore
 * drift as time passes, with no update call needed.
 */
using System;
using System.Globalization;
using Pellabex.Parzival.Date;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Outpost.Model
{
	/// <summary>
	/// A user's quest (contract), built from the backend's QuestData. Progression counts up to Goals; a claimed
	/// quest has a cooldown end date, after which the panel renews it. Dates are the server's, compared with the
	/// server-adjusted clock of DateUtils.
	/// </summary>
	public class Quest
	{
		public uint QuestId { get; private set; }
		public int GameMode { get; private set; }
		public QuestType Type { get; private set; }
		public string TitleLocaleId { get; private set; }
		public string InfoLocaleId { get; private set; }
		public string Icon { get; private set; }
		public uint QuestPoints { get; private set; }
		public uint Goals { get; private set; }
		public uint Progression { get; private set; }

		public string[] RequiredClassIds { get; private set; }
		public string[] RequiredWeaponIds { get; private set; }
		public string[] RequiredItemIds { get; private set; }
		public string[] RequiredItemTypes { get; private set; }
		public string[] RequiredCrateIds { get; private set; }
		public int[] RequiredCrateTypes { get; private set; }

		public float SkipCostFactor { get; private set; }
		public uint SkipMinimumCost { get; private set; }
		public DateTime SkipTimeoutEndDate { get; private set; }
		public DateTime CooldownEndDate { get; private set; }

		/// <summary>
		/// A quest whose Goals is zero counts as finished from the start, and progress from the
		/// server above Goals also counts as finished.
		/// </summary>
		public bool IsFinished => Progression >= Goals;
		/// <summary>
		/// ParseDate gives MinValue for a missing or unreadable cooldown date, so such a quest
		/// reads as unclaimed.
		/// </summary>
		public bool IsClaimed => CooldownEndDate != DateTime.MinValue;

		public TimeSpan CooldownRemainingTime => GetRemainingTime(CooldownEndDate);
		public TimeSpan SkipRemainingTime => GetRemainingTime(SkipTimeoutEndDate);

		/// <summary>
		/// The hard currency that skips the quest now: the skip cost factor per remaining minute of the skip timeout,
		/// never less than the skip minimum cost.
		/// </summary>
		public uint ForceSkipCurrencyCost
		{
			get
			{
				// Remaining minutes times the factor, rounded up: 10.2 minutes at a factor of 1.5
				// gives 15.3, so 16. Once the skip timeout has passed, or was never set, the
				// remaining time is zero and the cost falls to SkipMinimumCost.
				var cost = (uint)Mathf.CeilToInt((float)SkipRemainingTime.TotalMinutes * SkipCostFactor);
				return cost > SkipMinimumCost ? cost : SkipMinimumCost;
			}
		}

		private Quest()
		{
		}

		public void UpdateProgress()
		{
			UpdateProgress(1u);
		}

		public void UpdateProgress(uint increment)
		{
			// The sum is taken as ulong so a large increment cannot wrap around uint, then it is
			// clamped to Goals. Progression 4, Goals 5 and increment 3 give 5. A Progression above
			// Goals is cut down to Goals.
			Progression = (uint)Math.Min((ulong)Progression + increment, Goals);
		}

		public static Quest FromQuestData(QuestData questData)
		{
			var quest = new Quest();

			quest.QuestId = questData.QuestId;
			quest.GameMode = questData.GameMode;
			quest.Type = ParseQuestType(questData.Type);
			quest.TitleLocaleId = questData.TitleLocaleId;
			quest.InfoLocaleId = questData.InfoLocaleId;
			quest.Icon = questData.Icon;
			quest.QuestPoints = questData.QuestPoints;
			quest.Goals = questData.Goals;
			quest.Progression = questData.Progression;

			// Missing arrays become empty ones, so callers can loop over the requirements without
			// null checks.
			quest.RequiredClassIds = questData.RequiredClassIds ?? new string[0];
			quest.RequiredWeaponIds = questData.RequiredWeaponIds ?? new string[0];
			quest.RequiredItemIds = questData.RequiredItemIds ?? new string[0];
			quest.RequiredItemTypes = questData.RequiredItemTypes ?? new string[0];
			quest.RequiredCrateIds = questData.RequiredCrateIds ?? new string[0];
			quest.RequiredCrateTypes = questData.RequiredCrateTypes ?? new int[0];

			quest.SkipCostFactor = questData.SkipCostFactor;
			quest.SkipMinimumCost = questData.SkipMinimumCost;
			quest.SkipTimeoutEndDate = ParseDate(questData.SkipTimeoutEndDate);
			quest.CooldownEndDate = ParseDate(questData.CooldownEndDate);

			return quest;
		}

		private static QuestType ParseQuestType(string type)
		{
			QuestType questType;

			// The parse ignores case, so "kill" and "Kill" both map to KILL. An empty or unknown
			// name logs a warning and becomes NONE.
			if (string.IsNullOrEmpty(type) || !Enum.TryParse(type, true, out questType))
			{
				Debug.LogWarning(string.Format("[Quest.ParseQuestType] unknown quest type {0}", type));
				return QuestType.NONE;
			}

			return questType;
		}

		private static DateTime ParseDate(string date)
		{
			DateTime parsedDate;

			// With DateTimeStyles.None, a date carrying a zone or Z comes back in local time and
			// ToUniversalTime turns it back into UTC; a date without a zone is read as local time.
			// Empty or unparseable text gives MinValue, the "no date" marker.
			if (string.IsNullOrEmpty(date) || !DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
			{
				return DateTime.MinValue;
			}

			return parsedDate.ToUniversalTime();
		}

		private static TimeSpan GetRemainingTime(DateTime endDate)
		{
			if (endDate == DateTime.MinValue)
			{
				return TimeSpan.Zero;
			}

			// Measured against the server-adjusted clock; an end date already passed gives zero,
			// never a negative span.
			var remainingTime = endDate - DateUtils.UtcNowWithServerOffset;
			return remainingTime > TimeSpan.Zero ? remainingTime : TimeSpan.Zero;
		}
	}
}
