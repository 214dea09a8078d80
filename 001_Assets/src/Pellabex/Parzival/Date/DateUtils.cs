using System;
using Pellabex.Parzival.Localisation;

namespace Pellabex.Parzival.Date
{
	public static class DateUtils
	{
		/// <summary>
		/// DateTimeKind is Unspecified, so subtraction uses raw ticks whatever the kind of the
		/// input.
		/// </summary>
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		public static DateTime UtcNow => DateTime.UtcNow;
		/// <summary>
		/// The offset is subtracted, so a positive offset gives a time earlier than the device's
		/// UTC clock.
		/// </summary>
		public static DateTime UtcNowWithServerOffset => UtcNow - ServerDateOffset;
		public static TimeSpan ServerDateOffset { get; private set; }

		public static void SetServerDateOffset(TimeSpan serverDateOffset)
		{
			ServerDateOffset = serverDateOffset;
		}

		/// <summary>
		/// Convert and System.DateTime into Unix timestamp
		/// </summary>
		public static long DateTimeToUnixTimeStamp(DateTime date)
		{
			long ticks = date.Ticks - UnixEpoch.Ticks; // Convert windows ticks to seconds
			// A tick is 100 ns. Integer division truncates toward zero, so 1.9 seconds after the
			// epoch gives 1, and times before the epoch give negative values.
			ticks = ticks / 10000000;
			return ticks;
		}

		/// <summary>
		/// Convert Unix time value to a DateTime object.
		/// </summary>
		/// <param name="ticks">The Unix time stamp you want to convert to DateTime.</param>
		/// <returns>Returns DateTime object that represents value of the Unix time.</returns>
		public static DateTime UnixTicksToDateTime(long ticks)
		{
			return UnixEpoch.AddSeconds(ticks);
		}
		
		public static TimeSpan SecondsToTimeSpan(int seconds)
		{
			// Seconds over 59 roll into minutes and hours. For example, 3725 gives 1:02:05.
			return new TimeSpan(0, 0, seconds);
		}

		public static string SecondsToFormattedString(int seconds)
		{
			TimeSpan time = SecondsToTimeSpan(seconds);
			return TimespanToFormattedString(time);
		}

		/// <summary>
		/// Seconds appear only when there are no days or hours, and empty parts still leave their
		/// spaces. For example, 3725 s gives "1h 2m " and 65 s gives " 1m 5s" if the suffixes are
		/// h, m and s.
		/// </summary>
		public static string TimespanToFormattedString(TimeSpan timeSpan)
		{
			string day = string.Empty;
			string hour = string.Empty;
			string minute = string.Empty;
			string second = string.Empty;
			if (timeSpan.Days > 0)
			{
				day = $"{timeSpan.Days}{LocalisationManager.GetLocale("day_short")}";
			}

			if (timeSpan.Hours > 0 || timeSpan.Days > 0)
			{
				hour = $"{timeSpan.Hours}{LocalisationManager.GetLocale("hour_short")}";
			}
			else if (timeSpan.Seconds > 0)
			{
				second = $"{timeSpan.Seconds}{LocalisationManager.GetLocale("second_short")}";
			}

			if (timeSpan.Minutes > 0)
			{
				minute = $"{timeSpan.Minutes}{LocalisationManager.GetLocale("minute_short")}";
			}

			return string.IsNullOrEmpty(day)
				? $"{hour} {minute} {second}"
				: $"{day} {hour} {minute} {second}";
		}

		public static string DateTimeToFormattedString(DateTime date)
		{
			// Month, day, year order, with no zero padding.
			return $"{date.Month}/{date.Day}/{date.Year}";
		}
	}
}
