/*
 * Opens a websocket client connection from a URI. Open derives the host, port, path and whether
 * TLS is needed, then starts a Client connection. When the socket connects, Client_OnConnected
 * wraps it in a client-side WebsocketConnection in MESSAGE mode, which sends the upgrade request.
 * The completed handshake is reported through OnConnected, and Client errors are passed on
 * unchanged through OnError.
 */
using System;
using Verso;

namespace Verso.Protocols.Websockets
{
	public class WebsocketClient
	{
		private string host = "";
		private UInt16 port = 80;
		private string path = "";
		private WebsocketConnection websocketConnection;

		public WebsocketClient()
		{
		}

		/// <summary>
		/// False until a socket has connected and the WebsocketConnection exists.
		/// </summary>
		public bool Connected
		{
			get
			{
				if (websocketConnection == null)
					return false;
				else
					return websocketConnection.Connected;
			}
		}

		public void Open(string URI, byte[] certificate = null, string password = "")
        {
			Uri url = new Uri(URI);
			host = url.Host;

			bool secure = false;

			switch (url.Scheme)
			{
				case "http":
				case "ws":
					// The scheme's default port is used only when the URI gives none; an explicit
					// port overrides it at the check below.
					if (url.IsDefaultPort) port = 80;
					break;

				case "https":
				case "wss":

					if (url.IsDefaultPort) port = 443;
					secure = true;
					break;
			}

			if (!url.IsDefaultPort)	port = Convert.ToUInt16(url.Port);

			// PathAndQuery keeps any query string, so it appears in the request line sent during
			// the upgrade.
			path = url.PathAndQuery;

			ClientConfig config = new ClientConfig();

		    if (secure)
		    {
			    config.secureConfig = new SecureClientConfig();
			    config.secureConfig.targetHost = host;
			    config.secureConfig.certificate = certificate;
			    config.secureConfig.password = password;
		    }

			Client c = new Client(config);
			c.OnConnected += new Client.ConnectedHandler(Client_OnConnected);
			c.OnError += new Client.ErrorHandler(Client_OnError);
			c.Connect(host, port);		
		}
		
		/// <summary>
		/// Does nothing before the socket has connected.
		/// </summary>
		public void Close()
        {
			if (websocketConnection != null)
				websocketConnection.Close();
		}

		public event WebsocketClient.OnInfoHandler OnInfo;

		public event WebsocketClient.OnConnectedHandler OnConnected;

		public event WebsocketClient.OnErrorHandler OnError;

		private void Client_OnError(string error)
		{
			if (this.OnError != null)
			{
				this.OnError(error);
			}
		}

		private void Client_OnConnected(Connection connection)
		{
			if (this.OnInfo != null)
			{
				this.OnInfo("Socket connection stablished");
			}
			WebsocketConfig config = new WebsocketConfig();
			config.path = path;
			config.host = host;
			this.websocketConnection = new WebsocketConnection(connection, WebsocketMode.MESSAGE, true, config);
 			this.websocketConnection.OnWebsocketConnectionEstablished += this.WebSocket_OnWebsocketConnectionEstablished;
		}
		
		private void WebSocket_OnWebsocketConnectionEstablished(WebsocketConnection websocket)
		{
			if (this.OnConnected != null)
			{
				this.OnConnected(websocket);
			}
		}

		public delegate void OnInfoHandler(string info);

		public delegate void OnConnectedHandler(WebsocketConnection websocketConnection);

		public delegate void OnErrorHandler(string error);
	}
}
