/*
 * Serializable auth request built from a device id and a platform user id and name, plus client
 * version, time zone and build version.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserAuthRequestByPlatformCredentials : WebServiceRequestData
	{
		public string DeviceId;
		public string PlatformUserId;
		public string PlatformUserName;
		public int ClientVersion;
		public int TimeZone;
		/// <summary>
		/// Defaults to 2 at construction; the id-and-token request uses 1 and the id-and-uid
		/// request leaves it at 0.
		/// </summary>
		public uint Mode = 2;
		public int BuildVersion;

		public UserAuthRequestByPlatformCredentials(string deviceId, string platformUserId, string platformUserName, int clientVersion, int timeZone, int buildVersion)
		{
			DeviceId = deviceId;
			PlatformUserId = platformUserId;
			PlatformUserName = platformUserName;
			ClientVersion = clientVersion;
			TimeZone = timeZone;
			BuildVersion = buildVersion;
		}
	}
}
