/*
 * Serializable reply that carries a game server's IPv4 and IPv6 host addresses and its TCP and UDP
 * ports.
 */
using Pellabex.Senso.Model.Net;
using System;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class GameServerResponse : WebServiceResponseData
	{
		public string HostIPV4;
		public string HostIPV6;
		public uint TcpPort;
		public uint UdpPort;
	}
}
