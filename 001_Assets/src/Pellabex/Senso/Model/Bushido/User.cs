using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pellabex.Outpost.Model.Config;

namespace Pellabex.Senso.Model.Bushido
{
	#region User

	/// <summary>
	/// A player's profile as the backend keeps it: id, name, experience and level, elo, arena, medals and the
	/// mercenaries owned (by class id), one of them selected. Changes are told through PropertyChanged with the
	/// property's name ("MercenaryClassMap" when a mercenary is added).
	/// Levels follow the config's user levels: CMUserLevel.LevelXp is the experience at which a level starts.
	/// </summary>
	public class User : INotifyPropertyChanged
	{
		#region Constructors

		/// <summary>
		/// Starts with no mercenaries and none selected.
		/// </summary>
		public User(uint id, string name, uint xp, uint level, uint elo, uint arenaIndex, uint medals, uint games)
		{
			this.Id = id;
			this.Name = name;
			this.Xp = xp;
			this.Level = level;
			this.Elo = elo;
			this.ArenaIndex = arenaIndex;
			this.Medals = medals;
			this.Games = games;
			this.MercenaryClassMap = new Dictionary<string, UserMercenary>();
		}

		#endregion
		#region Properties

		public uint Id { get; protected set; }
		public string Name { get; protected set; }
		public uint Xp { get; protected set; }
		public uint Level { get; protected set; }
		public uint Elo { get; protected set; }
		public uint ArenaIndex { get; protected set; }
		public uint Medals { get; protected set; }
		public uint Games { get; protected set; }

		public Dictionary<string, UserMercenary> MercenaryClassMap { get; }
		public UserMercenary SelectedMercenary { get; private set; }
		public int MercenaryCount => this.MercenaryClassMap.Count;

		#endregion
		#region Level Properties

		/// <summary>
		/// With no config, or no row for the next level, the user counts as max level.
		/// </summary>
		public bool IsMaxLevel => !HasUserLevel(this.Level + 1);
		/// <summary>
		/// Worked in long so a smaller next start clamps to 0 instead of wrapping. Level 3 starting
		/// at 100 and level 4 at 250 gives 150.
		/// </summary>
		public uint CurrentLevelXp => this.IsMaxLevel ? 0 : ClampToUInt((long)GetLevelStartXp(this.Level + 1) - GetLevelStartXp(this.Level));
		/// <summary>
		/// Continuing the example, Xp 180 gives 80; Xp below the level start gives 0.
		/// </summary>
		public uint XpFromCurrentLevel => this.IsMaxLevel ? 0 : ClampToUInt((long)this.Xp - GetLevelStartXp(this.Level));

		#endregion
		#region Public

		public void AddMercenary(UserMercenary userMercenary, bool triggerEvent = true)
		{
			// The indexer replaces a mercenary with the same class id, so the map holds one per
			// class; a null ClassId throws.
			this.MercenaryClassMap[userMercenary.ClassId] = userMercenary;

			// Passing false lets bulk loading add mercenaries without raising one notification per
			// entry.
			if (triggerEvent)
			{
				this.OnPropertyChanged(nameof(this.MercenaryClassMap));
			}
		}

		public void SelectMercenary(UserMercenary userMercenary, bool triggerEvent = true)
		{
			// The mercenary is not checked against MercenaryClassMap.
			this.SelectedMercenary = userMercenary;

			if (triggerEvent)
			{
				this.OnPropertyChanged(nameof(this.SelectedMercenary));
			}
		}

		public bool HasMercenary(string classId)
		{
			// A null class id returns false instead of throwing.
			return classId != null && this.MercenaryClassMap.ContainsKey(classId);
		}

		public UserMercenary GetMercenaryByClassId(string classId)
		{
			UserMercenary userMercenary;
			// Null for a null or unknown class id.
			return classId != null && this.MercenaryClassMap.TryGetValue(classId, out userMercenary) ? userMercenary : null;
		}

		#endregion
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
		#region Protected

		// Notify a property change to those who are listening
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if(this.PropertyChanged == null) return;
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
		#region Private

		/// <summary>
		/// A missing config or level map reads as "no such level".
		/// </summary>
		private static bool HasUserLevel(uint level)
		{
			var configModel = ConfigManager.ConfigModel;
			return configModel != null && configModel.UserLevelMap != null && configModel.UserLevelMap.ContainsKey((int)level);
		}

		// The experience at which a level starts; the first level starts at 0 when the config has no row for it.
		private static int GetLevelStartXp(uint level)
		{
			var configModel = ConfigManager.ConfigModel;
			if (configModel == null || configModel.UserLevelMap == null || !configModel.UserLevelMap.ContainsKey((int)level))
			{
				return 0;
			}

			return configModel.UserLevelMap[(int)level].LevelXp;
		}

		private static uint ClampToUInt(long value)
		{
			return value < 0 ? 0 : (uint)value;
		}

		#endregion
	}

	#endregion
}
