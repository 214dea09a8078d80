/*
 * Serializable web service request whose constructor copies its eight arguments, in order, into
 * the public fields of the same names.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserCreateRequest : WebServiceRequestData
	{
		public string PlatformUserId;
		public string PlatformUserName;
		public string PlatformId;
		public string DeviceId;
		/// <summary>
		/// ClientVersion is unsigned, while TimeZone and BuildVersion are signed; the constructor
		/// stores the values as given, with no conversion or checks.
		/// </summary>
		public uint ClientVersion;
		public string LanguageId;
		public int TimeZone;
		public int BuildVersion;

		public UserCreateRequest(string platformUserId, string platformUserName, string platformId, string deviceId, uint clientVersion, string languageId, int timeZone, int buildVersion)
		{
			PlatformUserId = platformUserId;
			PlatformUserName = platformUserName;
			PlatformId = platformId;
			DeviceId = deviceId;
			ClientVersion = clientVersion;
			LanguageId = languageId;
			TimeZone = timeZone;
			BuildVersion = buildVersion;
		}
	}
}
