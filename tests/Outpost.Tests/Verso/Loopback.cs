using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;
using Xunit;

namespace Outpost.Tests.Verso
{
	// Loopback sockets and a bounded wait for events raised on Verso's threads.
	internal static class Loopback
	{
		public static TcpListener Listen()
		{
			// Port 0 lets the system pick a free port; Port reads back the chosen one.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			return listener;
		}

		public static int Port(TcpListener listener)
		{
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		// A connected pair of sockets: (accepted, connecting)
		public static (Socket, Socket) Pair()
		{
			TcpListener listener = Listen();
			Socket client = new Socket(SocketType.Stream, ProtocolType.Tcp);
			client.Connect(IPAddress.Loopback, Port(listener));
			// Connect completes against the backlog, so accepting afterwards on one thread works;
			// stopping the listener leaves both sockets open.
			Socket server = listener.AcceptSocket();
			listener.Stop();
			return (server, client);
		}

		public static T Next<T>(BlockingCollection<T> events)
		{
			T item;
			Assert.True(events.TryTake(out item, 20000), "timed out waiting for an event");
			return item;
		}
	}
}
