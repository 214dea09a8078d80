/*
 * Holds one player's mercenary (id, class id, xp, level, medals) as a model that raises change
 * notifications, and derives level-up progress from the class rarity's LevelXp table found through
 * ConfigManager.ConfigModel. FromMercenaryData builds a new instance from MercenaryData, and
 * UpdateFromMercenaryData copies later data onto an existing one. Every data and upgrade property
 * is recomputed on each read, so each follows the current Level and Xp without caching. ClassId is
 * set only by the constructor, so updates never change a mercenary's class.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Senso.Model.Bushido
{
	#region UserMercenary

	public class UserMercenary : INotifyPropertyChanged
	{
		#region Constructors

		public UserMercenary(uint id, string classId, uint xp, uint level, uint medals)
		{
			this.Id = id;
			this.ClassId = classId;
			this.Xp = xp;
			this.Level = level;
			this.Medals = medals;
		}
		
		#endregion
		#region Properties

		public uint Id { get; private set; }
		public string ClassId { get; }
		public uint Xp { get; private set; }
		public uint Level { get; private set; }
		public uint Medals { get; private set; }

		#endregion

		#region Data properties

		/// <summary>
		/// The current Level is passed along with ClassId, so the result can differ after a level
		/// change; a null result makes IsMaxLevel true.
		/// </summary>
		public CMClass CmClass => ConfigManager.ConfigModel.GetClassById(this.ClassId, this.Level);
		public CMClassRarity CmClassRarity => this.CmClass == null ? null : ConfigManager.ConfigModel.GetClassRarityById(this.CmClass.RarityId);

		#endregion

		#region Upgrade Properties

		/// <summary>
		/// Missing class or rarity data counts as max level, which zeroes every upgrade figure
		/// below. Example: with a LevelXp of length 3, Level 3 is max, and Level 2 may still read
		/// LevelXp[2].
		/// </summary>
		public bool IsMaxLevel => this.CmClass == null || this.CmClassRarity == null || this.Level >= this.CmClassRarity.LevelXp.Length;
		/// <summary>
		/// Xp span of the current level. Example: LevelXp {0, 100, 250} at Level 2 gives 250 - 100
		/// = 150.
		/// </summary>
		public uint CurrentLevelXp => this.IsMaxLevel ? 0 : (uint)(this.CmClassRarity.LevelXp[this.Level] - this.CmClassRarity.LevelXp[this.Level - 1]);
		/// <summary>
		/// Same example with Xp 180 gives 180 - 100 = 80.
		/// </summary>
		public uint XpFromCurrentLevel => this.IsMaxLevel ? 0 : (uint)(this.Xp - this.CmClassRarity.LevelXp[this.Level - 1]);
		/// <summary>
		/// Returns 0 once Xp reaches the next threshold, so the uint subtraction cannot wrap.
		/// Example: 250 - 180 = 70.
		/// </summary>
		public uint XpToNextLevel => this.IsMaxLevel || this.Xp >= this.CmClassRarity.LevelXp[this.Level] ? 0 : (uint)(this.CmClassRarity.LevelXp[this.Level] - this.Xp);
		/// <summary>
		/// At max level both parts are 0, giving NaN, so IsUpgradable tests IsMaxLevel first.
		/// Example: 80 / 150 ≈ 0.53.
		/// </summary>
		public float UpgradeNormalizedProgress => this.XpFromCurrentLevel / (float)this.CurrentLevelXp;
		/// <summary>
		/// Becomes true once Xp reaches LevelXp[Level]. Example: Xp 260 gives 160 / 150 ≥ 1.
		/// </summary>
		public bool IsUpgradable => !this.IsMaxLevel && this.UpgradeNormalizedProgress >= 1f;
		/// <summary>
		/// The cost table is indexed by Level - 1, like the lower xp threshold.
		/// </summary>
		public int UpgradeSoftCurrencyCost => this.IsUpgradable ? this.CmClassRarity.UpgradeSoftCurrencyCost[this.Level - 1] : 0;

		#endregion
		#region Public

		/// <summary>
		/// Only fields that differ are assigned and announced, in the order Id, Xp, Level, Medals.
		/// With triggerEvent false the values change silently. ClassId is not compared or copied.
		/// </summary>
		public void UpdateFromMercenaryData(MercenaryData mercenaryData, bool triggerEvent = true)
		{
			if (this.Id != mercenaryData.Id)
			{
				this.Id = mercenaryData.Id;
				
				if (triggerEvent)
				{
					this.OnPropertyChanged(nameof(this.Id));
				}
			}
			
			if (this.Xp != mercenaryData.Xp)
			{
				this.Xp = mercenaryData.Xp;
				
				if (triggerEvent)
				{
					this.OnPropertyChanged(nameof(this.Xp));
				}
			}
			
			if (this.Level != mercenaryData.Level)
			{
				this.Level = mercenaryData.Level;
				
				if (triggerEvent)
				{
					this.OnPropertyChanged(nameof(this.Level));
				}
			}
			
			if (this.Medals != mercenaryData.Medals)
			{
				this.Medals = mercenaryData.Medals;
				
				if (triggerEvent)
				{
					this.OnPropertyChanged(nameof(this.Medals));
				}
			}
		}

		/// <summary>
		/// Raises Level by one without checking IsUpgradable or IsMaxLevel and without changing Xp,
		/// so the upgrade properties then read the next thresholds.
		/// </summary>
		public void IncreaseLevel(bool triggerEvent = true)
		{
			this.Level++;

			if (triggerEvent)
			{
				this.OnPropertyChanged(nameof(this.Level));
			}
		}

		/// <summary>
		/// Unlike UpdateFromMercenaryData, this notifies even when the value is unchanged.
		/// </summary>
		public void SetMedals(uint medals, bool triggerEvent = true)
		{
			this.Medals = medals;
			
			if (triggerEvent)
			{
				this.OnPropertyChanged(nameof(this.Medals));
			}
		}
		
		public static UserMercenary FromMercenaryData(MercenaryData mercenaryData)
		{
			return new UserMercenary(mercenaryData.Id, mercenaryData.ClassId, mercenaryData.Xp, mercenaryData.Level,
				mercenaryData.Medals);
		}
		#endregion
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;
		
		#endregion
		#region Overridden from System.Object

		public override string ToString()
		{
			return string.Format("{{Id: {0}, ClassId: {1}, Xp: {2}, Level: {3}, Medals: {4}}}", this.Id, this.ClassId,
				this.Xp, this.Level, this.Medals);
		}
		
		#endregion
		#region Protected

		// Notify a property change to those who are listening
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The callers in this class pass nameof explicitly, so the CallerMemberName default is
			// not relied on. With no subscribers, nothing is raised.
			if(this.PropertyChanged == null) return;
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		
		#endregion
	}

	#endregion
}
