/*
 * Serializable auth request by numeric id and uid, with client version, time zone and build
 * version.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserAuthRequestByIdUid : WebServiceRequestData
	{
		/// <summary>
		/// The constructor never sets this, so it stays at the uint default of 0 unless a caller
		/// assigns it.
		/// </summary>
		public uint Mode;
		public uint Id;
		public string Uid;
		public int ClientVersion;
		public int TimeZone;
		public int BuildVersion;

		public UserAuthRequestByIdUid(uint id, string uid, int clientVersion, int timeZone, int buildVersion)
		{
			Id = id;
			Uid = uid;
			ClientVersion = clientVersion;
			TimeZone = timeZone;
			BuildVersion = buildVersion;
		}
	}
}
