/*
 * Web service request data that carries one token string, set when it is constructed.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class UserUpdateNotificationsRequest : WebServiceRequestData
	{
		public string Token;

		public UserUpdateNotificationsRequest(string token)
		{
			Token = token;
		}
	}
}
