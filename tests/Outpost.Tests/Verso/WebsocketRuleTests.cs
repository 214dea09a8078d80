/*
 * Drives the websocket server and client against a raw socket on the other end. The server test
 * sends an upgrade request and checks the accept header, then sends a masked frame in pieces and
 * finally an oversized frame. The client tests play the server, answering with a 101 that carries
 * a frame in the same write, or with a 403.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;
using Verso;
using Verso.Protocols.Websockets;
using Xunit;

namespace Outpost.Tests.Verso
{
	// The handshake and framing rules, with a raw socket on the other end.
	public class WebsocketRuleTests
	{
		/// <summary>
		/// Reads one byte at a time so that nothing past the blank line is consumed and later
		/// frames stay in the socket. It stops on a closed socket, and the receive timeout makes a
		/// silent peer throw.
		/// </summary>
		private static string ReadHeader(Socket socket)
		{
			var header = new StringBuilder();
			var b = new byte[1];
			socket.ReceiveTimeout = 20000;
			while (!header.ToString().EndsWith("\r\n\r\n") && socket.Receive(b) == 1)
				header.Append((char)b[0]);
			return header.ToString();
		}

		[Fact]
		public void ServerAnswersUpgradeAndReadsAFrameSplitAcrossReads()
		{
			var log = new BlockingCollection<string>();
			var (accepted, raw) = Loopback.Pair();
			var server = new WebsocketConnection(new Connection(accepted), WebsocketMode.MESSAGE, false);
			server.OnBinaryMessage += (ws, data) => log.Add(data.Length + " " + data[0] + " " + data[299]);

			raw.Send(Encoding.ASCII.GetBytes("GET /chat HTTP/1.1\r\nHost: x\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
				"Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n"));
			string reply = ReadHeader(raw);
			Assert.StartsWith("HTTP/1.1 101 ", reply);
			Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", reply); // RFC 6455 sample

			// A masked binary frame of 300 bytes (16-bit big-endian length), sent in pieces
			var frame = new byte[8 + 300];
			// 0x82 is FIN plus the binary opcode; 0x80 | 126 sets the mask bit and announces a
			// 16-bit length, 1 * 256 + 44 = 300.
			frame[0] = 0x82; frame[1] = 0x80 | 126; frame[2] = 1; frame[3] = 44;
			byte[] key = { 1, 2, 3, 4 };
			key.CopyTo(frame, 4);
			// Unmasked, byte i is i % 7, so the first is 0 and the last is 299 % 7 = 5, giving
			// "300 0 5".
			for (int i = 0; i < 300; i++) frame[8 + i] = (byte)((i % 7) ^ key[i % 4]);
			// The 308 bytes are split across the header, the length and the mask key, and the
			// pauses make separate reads likely.
			foreach (var (start, length) in new[] { (0, 1), (1, 2), (3, 3), (6, 100), (106, 202) })
			{
				raw.Send(frame, start, length, SocketFlags.None);
				Thread.Sleep(20);
			}
			Assert.Equal("300 0 5", Loopback.Next(log));

			// A frame declaring 2^32 + 5 bytes: the server closes with 1009 (too big) and hangs up
			raw.Send(new byte[] { 0x82, 0x80 | 127, 0, 0, 0, 1, 0, 0, 0, 5, 1, 2, 3, 4 });
			var close = new byte[4];
			for (int got = 0; got < 4; ) got += raw.Receive(close, got, 4 - got, SocketFlags.None);
			// 0x88 is FIN plus the close opcode, then length 2 and status 0x03F1 = 1009; the
			// zero-byte receive shows the server hung up.
			Assert.Equal(new byte[] { 0x88, 2, 0x03, 0xF1 }, close);
			Assert.Equal(0, raw.Receive(new byte[16]));
			raw.Close();
		}

		[Fact]
		public void ClientKeepsAFrameThatArrivesWithTheUpgradeReply()
		{
			var log = new BlockingCollection<string>();
			var listener = Loopback.Listen();
			var client = new WebsocketClient();
			client.OnConnected += ws => ws.OnTextMessage += (w, text) => log.Add(text);
			client.Open("ws://127.0.0.1:" + Loopback.Port(listener) + "/");

			using var raw = listener.AcceptSocket();
			ReadHeader(raw);
			raw.Send(Encoding.Latin1.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
				"Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n\r\n\u0081\u0002hi")); // one write: reply and a text frame
			Assert.Equal("hi", Loopback.Next(log));
			listener.Stop();
		}

		[Fact]
		public void ClientRefusedByTheServerIsNotConnected()
		{
			var listener = Loopback.Listen();
			var client = new WebsocketClient();
			bool connected = false;
			client.OnConnected += ws => connected = true;
			client.Open("ws://127.0.0.1:" + Loopback.Port(listener) + "/");

			using var raw = listener.AcceptSocket();
			ReadHeader(raw);
			raw.Send(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n"));
			Assert.Equal(0, raw.Receive(new byte[16])); // the client hangs up (times out otherwise)
			Assert.False(connected);
			Assert.False(client.Connected);
			listener.Stop();
		}
	}
}
