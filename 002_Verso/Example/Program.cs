/*
 * Main binds a listener to a loopback port the OS picks and sets up the server replies inside the
 * accept callback. It sets up the client's three sends inside OnConnected, then blocks on two
 * countdowns: the client's handlers signal one per reply, and each side's close handler signals
 * the other. The server tells the raw binary message from the AMF3 one only by arrival order, and
 * it re-encodes the decoded object as its reply. The exit code is 0 only when both waits finish
 * within five seconds each.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using Verso.Protocols.AMF3;
using Verso.Protocols.Websockets;

namespace Verso.Example
{
	//Verso on loopback: a WebSocket server side (WebsocketConnection over an accepted socket)
	//and a WebsocketClient exchange a text message, a binary message and an AMF3 object.
	public class Program
	{
		/// <summary>
		/// Counts the text reply, the binary reply and the AMF3 echo, signalled only by the
		/// client's handlers.
		/// </summary>
		private static CountdownEvent received = new CountdownEvent(3);
		/// <summary>
		/// One signal from the server's close handler and one from the client's.
		/// </summary>
		private static CountdownEvent closed = new CountdownEvent(2);

		public static int Main(string[] args)
		{
			// Port 0 asks the OS for any free port, which is read back for the client's URL.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;

			//Server side: answers the upgrade on the accepted socket, then replies to each message
			listener.BeginAcceptSocket(result =>
			{
				Connection connection = new Connection(listener.EndAcceptSocket(result));
				WebsocketConnection server = new WebsocketConnection(connection, WebsocketMode.MESSAGE, false);
				int binaryCount = 0;
				server.OnTextMessage += (ws, text) =>
				{
					Console.WriteLine("server received text: " + text);
					ws.SendTextMessage("hello client", 1024);
				};
				server.OnBinaryMessage += (ws, data) =>
				{
					// The first binary message is taken as the raw bytes and every later one as
					// AMF3, so this depends on the client sending the raw bytes before the encoded
					// object.
					if (++binaryCount == 1)
					{
						Console.WriteLine("server received binary: " + BitConverter.ToString(data));
						ws.SendBinaryMessage(new byte[] { 9, 8, 7 }, 0, 3, 1024);
					}
					else
					{
						object obj = Decode(data);
						Console.WriteLine("server received AMF3 object: " + Show(obj));
						byte[] reply = new AMF3Encoder().Encode(obj);
						ws.SendBinaryMessage(reply, 0, reply.Length, 1024);
					}
				};
				server.OnWebsocketConnectionClosed += ws => { Console.WriteLine("server: connection closed"); closed.Signal(); };
			}, null);

			//Client side
			WebsocketClient client = new WebsocketClient();
			client.OnError += error => Console.WriteLine("client error: " + error);
			client.OnConnected += ws =>
			{
				Console.WriteLine("client connected to port " + port);
				int binaryCount = 0;
				ws.OnTextMessage += (w, text) => { Console.WriteLine("client received text: " + text); received.Signal(); };
				ws.OnBinaryMessage += (w, data) =>
				{
					if (++binaryCount == 1)
						Console.WriteLine("client received binary: " + BitConverter.ToString(data));
					else
						Console.WriteLine("client received AMF3 object: " + Show(Decode(data)));
					received.Signal();
				};
				ws.OnWebsocketConnectionClosed += w => { Console.WriteLine("client: connection closed"); closed.Signal(); };

				ws.SendTextMessage("hello server", 1024);
				ws.SendBinaryMessage(new byte[] { 1, 2, 3, 4 }, 0, 4, 1024);

				Dictionary<string, object> obj = new Dictionary<string, object>();
				obj["name"] = "Verso ✓";
				obj["count"] = 42;
				obj["ratio"] = 0.75;
				obj["list"] = new List<object> { 1, "two", 3.5 };
				obj["date"] = new DateTime(2020, 5, 17, 12, 30, 0, DateTimeKind.Utc);
				byte[] amf = new AMF3Encoder().Encode(obj);
				ws.SendBinaryMessage(amf, 0, amf.Length, 1024);
			};
			client.Open("ws://127.0.0.1:" + port + "/example");

			// Close runs even after a timeout, so both sides still get the chance to report their
			// close.
			bool ok = received.Wait(5000);
			client.Close();
			// The close wait comes first in the expression, so it runs whether or not the replies
			// arrived.
			ok = closed.Wait(5000) && ok;
			listener.Stop();
			Console.WriteLine(ok ? "done" : "timed out");
			return ok ? 0 : 1;
		}

		private static object Decode(byte[] data)
		{
			AMF3Decoder decoder = new AMF3Decoder();
			decoder.AddData(data);
			return decoder.Decode();
		}

		private static string Show(object obj)
		{
			if (obj == null) return "null";
			if (obj is string) return "\"" + obj + "\"";
			// DateTime also implements IFormattable, so it is caught here first to get a fixed
			// invariant format, such as 2020-05-17 12:30:00.000.
			if (obj is DateTime) return ((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
			// Prefixes the runtime type name, so a boxed int 42 shows as "Int32 42" and 0.75 as
			// "Double 0.75".
			if (obj is IFormattable) return obj.GetType().Name + " " + ((IFormattable)obj).ToString(null, CultureInfo.InvariantCulture);

			StringBuilder sb = new StringBuilder();
			if (obj is Dictionary<string, object>)
			{
				foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)obj)
					sb.Append(sb.Length == 0 ? "{ " : ", ").Append(pair.Key).Append(": ").Append(Show(pair.Value));
				return sb.Append(" }").ToString();
			}
			if (obj is List<object>)
			{
				foreach (object item in (List<object>)obj)
					sb.Append(sb.Length == 0 ? "[" : ", ").Append(Show(item));
				return sb.Append("]").ToString();
			}
			return obj.ToString();
		}
	}
}
