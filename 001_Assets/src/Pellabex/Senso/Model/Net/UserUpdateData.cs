/*
 * Serializable partial update of user values. Each value is paired with a bool named Update plus
 * the value's name. Every member is an optional data member, so a data-contract serializer accepts
 * payloads that omit it. The type holds no logic, so how the flags are read is up to the code that
 * uses it.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	[DataContract]
	public class UserUpdateData
	{
		/// <summary>
		/// Omitted members keep field defaults, false for flags and 0 or null for values, so a
		/// missing pair reads as flag off.
		/// </summary>
		[DataMember(IsRequired = false)]
		public bool UpdateXp;
		[DataMember(IsRequired = false)]
		public uint Xp;

		[DataMember(IsRequired = false)]
		public bool UpdateLevel;
		[DataMember(IsRequired = false)]
		public uint Level;

		[DataMember(IsRequired = false)]
		public bool UpdateElo;
		[DataMember(IsRequired = false)]
		public uint Elo;

		[DataMember(IsRequired = false)]
		public bool UpdateArenaIndex;
		[DataMember(IsRequired = false)]
		public uint ArenaIndex;

		[DataMember(IsRequired = false)]
		public bool UpdateSoftCurrency;
		[DataMember(IsRequired = false)]
		public uint SoftCurrency;

		[DataMember(IsRequired = false)]
		public bool UpdateHardCurrency;
		[DataMember(IsRequired = false)]
		public uint HardCurrency;

		[DataMember(IsRequired = false)]
		public bool UpdateVictoryRewardPoints;
		[DataMember(IsRequired = false)]
		public uint VictoryRewardPoints;

		[DataMember(IsRequired = false)]
		public bool UpdateVictoryRewardDate;
		[DataMember(IsRequired = false)]
		public string VictoryRewardDate;

		[DataMember(IsRequired = false)]
		public bool UpdateMedals;
		[DataMember(IsRequired = false)]
		public uint Medals;

		[DataMember(IsRequired = false)]
		public bool UpdateTutorialComplete;
		[DataMember(IsRequired = false)]
		public bool TutorialComplete;
	}
}
