/*
 * Connect returns at once, and the outcome arrives later on the background thread through
 * OnConnected or OnError. Handlers must therefore be attached before Connect is called, and they
 * run off the caller's thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Verso
{
	//Opens a TCP connection (through TLS when the config has a secureConfig) on its own thread,
	//then raises OnConnected with the Connection, or OnError with what went wrong.
	public class Client
	{
		private ClientConfig config;

		public Client(ClientConfig config)
		{
			this.config = config;
		}

		public delegate void ConnectedHandler(Connection connection);

		public delegate void ErrorHandler(string error);

		public event ConnectedHandler OnConnected;

		public event ErrorHandler OnError;

		public void Connect(string host, ushort port)
		{
			Thread thread = new Thread(() => ConnectingThread(host, port));
			thread.IsBackground = true;
			thread.Start();
		}

		private void ConnectingThread(string host, ushort port)
		{
			Connection connection;
			Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);

			try
			{
				socket.Connect(host, port);

				if (this.config.secureConfig != null)
				{
					// ownsSocket is false, so disposing this NetworkStream leaves the socket open
					// for the Connection to close.
					SslStream sslStream = new SslStream(new NetworkStream(socket, false), false);
					X509CertificateCollection certificates = new X509CertificateCollection();
					if (this.config.secureConfig.certificate != null)
					{
						// Bad PKCS#12 bytes or a wrong password throw here and end up in the catch
						// below.
						certificates.Add(X509CertificateLoader.LoadPkcs12(this.config.secureConfig.certificate, this.config.secureConfig.password));
					}
					sslStream.AuthenticateAsClient(this.config.secureConfig.targetHost, certificates, false);
					connection = new Connection(socket, sslStream);
				}
				else
				{
					connection = new Connection(socket);
				}
			}
			catch (Exception e)
			{
				// On any failure, the socket is closed and only the exception message reaches
				// OnError, and OnConnected is never raised.
				socket.Close();
				if (this.OnError != null)
				{
					this.OnError(e.Message);
				}
				return;
			}

			// This is raised outside the try, so an exception thrown by an OnConnected handler is
			// not reported through OnError.
			if (this.OnConnected != null)
			{
				this.OnConnected(connection);
			}
		}
	}
}
