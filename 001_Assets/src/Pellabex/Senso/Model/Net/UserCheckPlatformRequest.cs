/*
 * Serializable web service request that carries one platform user id, set by its constructor.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserCheckPlatformRequest : WebServiceRequestData
	{
		public string PlatformUserId;

		public UserCheckPlatformRequest(string platformUserId)
		{
			PlatformUserId = platformUserId;
		}
	}
}
