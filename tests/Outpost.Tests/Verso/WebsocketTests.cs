/*
 * Runs a Verso websocket client against a server over loopback. It covers the connection, a text
 * message split into frames, and a binary echo of a slice. A ping must be answered by a masked
 * pong, checked on the raw bytes, and both ends must see the close.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using Verso;
using Verso.Protocols.Websockets;
using Xunit;

namespace Outpost.Tests.Verso
{
	public class WebsocketTests
	{
		[Fact]
		public void ClientAndServerExchangeMessagesPingAndClose()
		{
			var log = new BlockingCollection<string>();
			// Appended on a network thread and read by the spin loop, hence the lock.
			var wire = new StringBuilder(); // what the server side reads
			var listener = Loopback.Listen();
			WebsocketConnection server = null;
			var serverReady = new ManualResetEventSlim(); // the server's handlers are on before the client sends
			listener.BeginAcceptSocket(r =>
			{
				var connection = new Connection(listener.EndAcceptSocket(r));
				server = new WebsocketConnection(connection, WebsocketMode.BOTH, false);
				connection.OnDataReceived += (c, data) => { lock (wire) wire.Append(Convert.ToHexString(data)); };
				server.OnTextFrame += (ws, type, fin, cont, mask, text) => log.Add("frame " + text + " " + fin + " " + cont);
				// Frame size 100 is larger than the reply, so the reply goes out as one frame.
				server.OnTextMessage += (ws, text) => { log.Add("server text " + text); ws.SendTextMessage("re " + text, 100); };
				// Echoes only offset 1, count 2, so 01020304 comes back as 0203.
				server.OnBinaryMessage += (ws, data) => { log.Add("server binary " + Convert.ToHexString(data)); ws.SendBinaryMessage(data, 1, 2, 100); };
				server.OnWebsocketConnectionClosed += ws => log.Add("server closed");
				serverReady.Set();
			}, null);

			var client = new WebsocketClient();
			WebsocketConnection clientWs = null;
			client.OnConnected += ws =>
			{
				clientWs = ws;
				ws.OnTextMessage += (w, text) => log.Add("client text " + text);
				ws.OnBinaryMessage += (w, data) => log.Add("client binary " + Convert.ToHexString(data));
				ws.OnWebsocketConnectionClosed += w => log.Add("client closed");
				log.Add("connected");
			};
			client.Open("ws://127.0.0.1:" + Loopback.Port(listener) + "/chat");
			Assert.Equal("connected", Loopback.Next(log));
			Assert.True(client.Connected);
			Assert.True(serverReady.Wait(20000));

			// Frames of at most 5 bytes: "hello", then " ✓", a space plus the three-byte check
			// mark.
			clientWs.SendTextMessage("hello ✓", 5); // 9 UTF-8 bytes in two frames
			Assert.Equal("frame hello False False", Loopback.Next(log));
			Assert.Equal("frame  ✓ True True", Loopback.Next(log));
			Assert.Equal("server text hello ✓", Loopback.Next(log));
			Assert.Equal("client text re hello ✓", Loopback.Next(log));

			clientWs.SendBinaryMessage(new byte[] { 1, 2, 3, 4 }, 0, 4, 100);
			Assert.Equal("server binary 01020304", Loopback.Next(log));
			Assert.Equal("client binary 0203", Loopback.Next(log));

			server.SendPingFrame("hi"); // the client answers with a pong carrying the same data, masked as every client frame (RFC 6455 5.1)
			Assert.True(SpinWait.SpinUntil(() =>
			{
				string w;
				lock (wire) w = wire.ToString();
				// The last 8 bytes must start with 8A 82: FIN with the pong opcode, then the mask
				// bit with length 2.
				if (w.Length < 16 || !w.Substring(w.Length - 16).StartsWith("8A82")) return false;
				byte[] pong = Convert.FromHexString(w.Substring(w.Length - 16)); // 8A 82, masking key, masked "hi"
				// Unmasking XORs each data byte with the key byte in the same position, which here
				// are bytes 2 and 3.
				return (pong[6] ^ pong[2]) == 'h' && (pong[7] ^ pong[3]) == 'i';
			}, 20000));

			client.Close();
			// The two close events may arrive in either order, hence the sort.
			var closed = new[] { Loopback.Next(log), Loopback.Next(log) };
			Array.Sort(closed);
			Assert.Equal(new[] { "client closed", "server closed" }, closed);
			Assert.False(client.Connected);
			listener.Stop();
		}
	}
}
