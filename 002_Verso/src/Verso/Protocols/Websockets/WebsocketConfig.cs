/*
 * Holds the handshake values that SendUpgradeRequest writes into the request line and headers; the
 * defaults apply unless overwritten.
 */
namespace Verso.Protocols.Websockets
{
	public class WebsocketConfig
	{
		public string path = "/";
		public string host = "";
		public string protocol = "";
		public string origin = "";
		public string httpVersion = "1.1";
		public string websocketVersion = "13";
		public string websocketKey = "dGhlIHNhbXBsZSBub25jZQ==";
	}
}
