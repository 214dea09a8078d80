/*
 * Serializable auth request carrying a numeric id, a token and the client version; Mode defaults
 * to 1, while the platform-credential request uses 2.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserAuthRequestByIdToken : WebServiceRequestData
	{
		public uint Id;
		public string Token;
		public int ClientVersion;
		public uint Mode = 1;

		public UserAuthRequestByIdToken(uint id, string token, int clientVersion)
		{
			Id = id;
			Token = token;
			ClientVersion = clientVersion;
		}
	}
}
