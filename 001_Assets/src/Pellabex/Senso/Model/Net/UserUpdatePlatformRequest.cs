/*
 * Serializable web service request that pairs a platform user id with a platform user name, both
 * set by its constructor.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserUpdatePlatformRequest : WebServiceRequestData
	{
		public string PlatformUserId;
		public string PlatformUserName;

		public UserUpdatePlatformRequest(string platformUserId, string platformUserName)
		{
			PlatformUserId = platformUserId;
			PlatformUserName = platformUserName;
		}
	}
}
