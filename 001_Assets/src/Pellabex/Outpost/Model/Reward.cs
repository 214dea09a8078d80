using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Date;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model
{
	#region Reward

	/// <summary>
	/// A crate the user owns (one of the user's rewards): its config (CMReward), its kind ("default", "victory", "free")
	/// and its unlock end date. The state follows from the date: no date is locked, a date in the future is unlocking,
	/// a date reached is unlocked and ready to open. Dates are the server's (UTC), compared with the server-adjusted clock.
	/// </summary>
	public class Reward : INotifyPropertyChanged
	{
		#region Constructors

		/// <summary>
		/// id is the user's crate id; rewardId is the config id that CMReward looks up.
		/// </summary>
		public Reward(uint id, string rewardId, string type, DateTime unlockEndDate, uint userLevel)
		{
			this.Id = id;
			this.RewardId = rewardId;
			this.Type = type;
			this.UnlockEndDate = unlockEndDate;
			this.UserLevel = userLevel;
		}

		#endregion
		#region Properties

		public uint Id { get; }
		public string RewardId { get; }
		public string Type { get; }
		public DateTime UnlockEndDate { get; private set; }
		public uint UserLevel { get; }

		#endregion
		#region Data properties

		/// <summary>
		/// Looked up on every read; null while the config is not loaded or the id is unknown, so
		/// UnlockTime and ForceHardCurrencyCost fall back to 0.
		/// </summary>
		public CMReward CMReward => ConfigManager.ConfigModel?.GetRewardById(this.RewardId);

		/// <summary>
		/// Seconds the crate takes to unlock
		/// </summary>
		public int UnlockTime => this.CMReward?.UnlockTime ?? 0;

		public bool HasUnlockEndDate => this.UnlockEndDate != DateTime.MinValue;

		public RewardState State
		{
			get
			{
				if (!this.HasUnlockEndDate)
				{
					return RewardState.Default;
				}

				// Reaching the end date exactly counts as Unlocked. The state changes with the
				// clock, and no PropertyChanged is raised when the date passes.
				return this.UnlockEndDate > DateUtils.UtcNowWithServerOffset ? RewardState.Unlocking : RewardState.Unlocked;
			}
		}

		/// <summary>
		/// Time left until the crate is unlocked (zero when it is not unlocking)
		/// </summary>
		public TimeSpan UnlockRemainingTime
		{
			get
			{
				if (!this.HasUnlockEndDate)
				{
					return TimeSpan.Zero;
				}

				TimeSpan remaining = this.UnlockEndDate - DateUtils.UtcNowWithServerOffset;
				return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Hard currency it costs to open the crate now: the time still to wait (in minutes, the whole unlock time when the
		/// unlock has not started) times the crate's force factor, rounded up
		/// </summary>
		public uint ForceHardCurrencyCost
		{
			get
			{
				CMReward cmReward = this.CMReward;
				if (cmReward == null || this.State == RewardState.Unlocked)
				{
					return 0;
				}

				// E.g. a locked crate with UnlockTime 3600 s and factor 0.5 costs 60 × 0.5 = 30;
				// while unlocking with 90 s left it costs 1.5 × 0.5 = 0.75, rounded up to 1.
				double minutes = this.State == RewardState.Unlocking ? this.UnlockRemainingTime.TotalMinutes : this.UnlockTime / 60.0;
				return (uint) Math.Ceiling(minutes * cmReward.ForceHardCurrencyFactor);
			}
		}

		#endregion
		#region Public

		public void SetUnlockEndDate(DateTime unlockEndDate, bool triggerEvent = true)
		{
			// Setting the same date again changes nothing and raises no event.
			if (this.UnlockEndDate == unlockEndDate)
			{
				return;
			}

			this.UnlockEndDate = unlockEndDate;

			// Pass false to update without notifying listeners.
			if (triggerEvent)
			{
				// Listeners get "UnlockEndDate" only; State, UnlockRemainingTime and the cost
				// derive from it and raise no events of their own.
				this.OnPropertyChanged(nameof(this.UnlockEndDate));
			}
		}

		/// <summary>
		/// Reads a server date (UTC); a missing date means the unlock has not started
		/// </summary>
		public static DateTime ParseUnlockEndDate(string unlockEndDate)
		{
			if (string.IsNullOrEmpty(unlockEndDate))
			{
				return DateTime.MinValue;
			}

			DateTime date;
			// A date without an offset is taken as UTC and the result is kept as UTC, to compare
			// with UtcNowWithServerOffset.
			if (!DateTime.TryParse(unlockEndDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
			{
				return DateTime.MinValue;
			}

			return date;
		}

		public static Reward FromRewardData(RewardData rewardData)
		{
			return new Reward(rewardData.Id, rewardData.RewardId, rewardData.Type, ParseUnlockEndDate(rewardData.UnlockEndDate), rewardData.UserLevel);
		}

		#endregion
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
		#region Overridden from System.Object

		public override string ToString()
		{
			return string.Format("{{Id: {0}, RewardId: {1}, Type: {2}, UnlockEndDate: {3}, UserLevel: {4}}}", this.Id, this.RewardId,
				this.Type, this.UnlockEndDate, this.UserLevel);
		}

		#endregion
		#region Protected

		// Notify a property change to those who are listening
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged == null) return;
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}

	#endregion
}
