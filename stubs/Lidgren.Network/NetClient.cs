// Stand-in for Lidgren.Network (Lidgren UDP networking library; no Lidgren.Network package is served on NuGet): a small
// working UDP client peer over System.Net.Sockets.UdpClient, with a framing of its own that the backend stand-in speaks.
//
// Wire format: one message per UDP datagram; the first byte is the kind.
//   1 Connect     client -> server   appId:string  hail:bytes (rest of the datagram)
//   2 Approved    server -> client   reason:string
//   3 Data        both ways          payload:bytes (rest of the datagram)
//   4 Disconnect  both ways          reason:string
//   string = 7-bit encoded UTF-8 byte count, then the bytes (System.IO.BinaryWriter.Write(string)); so are strings
//   written into messages (NetOutgoingMessage.Write(string), CreateMessage(string)).
// The client sends Connect every ResendHandshakeInterval seconds until Approved or Disconnect comes back, giving up after
// MaximumHandshakeAttempts tries (status Disconnected, "no response from remote host"). A Disconnect from the server, or
// NetClient.Disconnect, ends the connection. There is no resend layer: loopback does not lose datagrams.
//
// Incoming messages are queued for ReadMessage; the callback given to RegisterReceivedCallback is posted to its
// SynchronizationContext (with the peer as state) each time one is queued. A status change arrives as a StatusChanged
// message holding (byte)NetConnectionStatus then a reason string.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lidgren.Network
{
    [Flags]
    public enum NetIncomingMessageType
    {
        Error = 0,
        StatusChanged = 1 << 0,
        UnconnectedData = 1 << 1,
        ConnectionApproval = 1 << 2,
        Data = 1 << 3,
        Receipt = 1 << 4,
        DiscoveryRequest = 1 << 5,
        DiscoveryResponse = 1 << 6,
        VerboseDebugMessage = 1 << 7,
        DebugMessage = 1 << 8,
        WarningMessage = 1 << 9,
        /// <summary>
        /// Lidgren's enum goes on with further flags, such as NatIntroductionSuccess and
        /// ConnectionLatencyUpdated. This stub stops at ErrorMessage, so those types can be neither
        /// enabled nor received.
        /// </summary>
        ErrorMessage = 1 << 10
    }

    public enum NetConnectionStatus : byte
    {
        None = 0,
        InitiatedConnect = 1,
        ReceivedInitiation = 2,
        RespondedAwaitingApproval = 3,
        RespondedConnect = 4,
        Connected = 5,
        Disconnecting = 6,
        Disconnected = 7
    }

    public enum NetDeliveryMethod : byte
    {
        Unknown = 0,
        Unreliable = 1,
        UnreliableSequenced = 2,
        ReliableUnordered = 34,
        ReliableSequenced = 35,
        ReliableOrdered = 67
    }

    public enum NetSendResult
    {
        FailedNotConnected = 0,
        Sent = 1,
        Queued = 2,
        Dropped = 3
    }

    public class NetPeerConfiguration
    {
        private NetIncomingMessageType disabledTypes = NetIncomingMessageType.ConnectionApproval | NetIncomingMessageType.UnconnectedData |
                                                       NetIncomingMessageType.VerboseDebugMessage | NetIncomingMessageType.DiscoveryRequest |
                                                       NetIncomingMessageType.DiscoveryResponse;

        public NetPeerConfiguration(string appIdentifier)
        {
            if (string.IsNullOrEmpty(appIdentifier))
            {
                throw new ArgumentException("App identifier must be at least one character long");
            }

            AppIdentifier = appIdentifier;
        }

        public string AppIdentifier { get; }

        // No router to open a port on: a loopback peer needs none.
        public bool EnableUPnP { get; set; }

        public int MaximumHandshakeAttempts { get; set; } = 5;
        public float ResendHandshakeInterval { get; set; } = 1.0f;

        public void SetMessageTypeEnabled(NetIncomingMessageType type, bool enabled)
        {
            if (enabled)
            {
                disabledTypes &= ~type;
            }
            else
            {
                disabledTypes |= type;
            }
        }

        public bool IsMessageTypeEnabled(NetIncomingMessageType type)
        {
            return (disabledTypes & type) == 0;
        }
    }

    internal static class NetWire
    {
        public const byte Connect = 1;
        public const byte Approved = 2;
        public const byte Data = 3;
        public const byte Disconnect = 4;

        public static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value ?? string.Empty);
        }
    }

    public class NetOutgoingMessage
    {
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;

        internal NetOutgoingMessage(int initialCapacity)
        {
            stream = new MemoryStream(Math.Max(initialCapacity, 0));
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public int LengthBytes => (int)stream.Length;

        public byte[] Data => stream.ToArray();

        public void Write(byte[] source)
        {
            writer.Write(source);
        }

        public void Write(string source)
        {
            NetWire.WriteString(writer, source);
        }
    }

    /// <summary>
    /// Unlike Lidgren's NetIncomingMessage, this one reads only bytes and strings (ReadByte,
    /// ReadString). Other data must be taken from Data.
    /// </summary>
    public class NetIncomingMessage
    {
        private readonly BinaryReader reader;

        internal NetIncomingMessage(NetIncomingMessageType type, byte[] data, IPEndPoint sender)
        {
            MessageType = type;
            Data = data;
            SenderEndPoint = sender;
            reader = new BinaryReader(new MemoryStream(data, false), Encoding.UTF8);
        }

        public NetIncomingMessageType MessageType { get; }

        // Exactly the message's bytes.
        public byte[] Data { get; }

        public int LengthBytes => Data.Length;

        public IPEndPoint SenderEndPoint { get; }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public string ReadString()
        {
            return reader.ReadString();
        }

        internal static NetIncomingMessage Status(NetConnectionStatus status, string reason, IPEndPoint sender)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write((byte)status);
                NetWire.WriteString(writer, reason);
            }

            return new NetIncomingMessage(NetIncomingMessageType.StatusChanged, stream.ToArray(), sender);
        }

        internal static NetIncomingMessage Text(NetIncomingMessageType type, string text)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                NetWire.WriteString(writer, text);
            }

            return new NetIncomingMessage(type, stream.ToArray(), null);
        }
    }

    public class NetClient
    {
        private readonly ConcurrentQueue<NetIncomingMessage> received = new ConcurrentQueue<NetIncomingMessage>();
        private readonly ConcurrentQueue<byte[]> sendQueue = new ConcurrentQueue<byte[]>();
        private readonly object statusLock = new object();
        private UdpClient udp;
        private IPEndPoint remote;
        private CancellationTokenSource running;
        private SendOrPostCallback receivedCallback;
        private SynchronizationContext receivedContext;
        private NetConnectionStatus connectionStatus = NetConnectionStatus.Disconnected;

        public NetClient(NetPeerConfiguration config)
        {
            Configuration = config;
        }

        public NetPeerConfiguration Configuration { get; }

        public NetConnectionStatus ConnectionStatus
        {
            get
            {
                lock (statusLock)
                {
                    return connectionStatus;
                }
            }
        }

        // Public methods ////

        public void RegisterReceivedCallback(SendOrPostCallback callback, SynchronizationContext syncContext = null)
        {
            receivedCallback = callback;
            // Lidgren throws a NetException when neither syncContext nor
            // SynchronizationContext.Current is set. This stub accepts that case and later, in
            // Enqueue, calls the callback directly on whichever thread queued the message, often a
            // thread-pool thread of the receive loop.
            receivedContext = syncContext ?? SynchronizationContext.Current;
        }

        /// <summary>
        /// Lidgren's Start binds the socket and starts the network thread. This stub only creates
        /// the cancellation source. The socket is bound later, in Connect, to an ephemeral port of
        /// the remote address's family.
        /// </summary>
        public void Start()
        {
            if (running == null)
            {
                running = new CancellationTokenSource();
            }
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage(0);
        }

        public NetOutgoingMessage CreateMessage(int initialCapacity)
        {
            return new NetOutgoingMessage(initialCapacity);
        }

        public NetOutgoingMessage CreateMessage(string content)
        {
            var message = new NetOutgoingMessage(content?.Length + 5 ?? 1);
            message.Write(content);
            return message;
        }

        public void Connect(string host, int port, NetOutgoingMessage hailMessage)
        {
            if (running == null)
            {
                throw new InvalidOperationException("Must call Start() first");
            }

            lock (statusLock)
            {
                if (connectionStatus != NetConnectionStatus.Disconnected && connectionStatus != NetConnectionStatus.None)
                {
                    throw new InvalidOperationException("Connect attempt failed; already connected");
                }
            }

            IPAddress address = ResolveAddress(host);
            remote = new IPEndPoint(address, port);
            udp = new UdpClient(address.AddressFamily);
            udp.Client.Bind(new IPEndPoint(address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(NetWire.Connect);
                NetWire.WriteString(writer, Configuration.AppIdentifier);
                if (hailMessage != null)
                {
                    writer.Write(hailMessage.Data);
                }
            }

            byte[] connectDatagram = stream.ToArray();
            SetStatus(NetConnectionStatus.InitiatedConnect, "Locally requested connect");
            CancellationToken token = running.Token;
            Task.Run(() => ReceiveLoopAsync(udp, token));
            Task.Run(() => ConnectLoopAsync(connectDatagram, token));
        }

        public NetIncomingMessage ReadMessage()
        {
            return received.TryDequeue(out NetIncomingMessage message) ? message : null;
        }

        // Messages are not pooled here; a recycled message is left to the garbage collector.
        public void Recycle(NetIncomingMessage message)
        {
        }

        /// <summary>
        /// The delivery method is ignored. Lidgren sequences and resends messages sent with the
        /// reliable and sequenced methods, but here every message goes out as one bare Data
        /// datagram with no acknowledgement or ordering. The result is always Queued while
        /// connected, never Sent.
        /// </summary>
        public NetSendResult SendMessage(NetOutgoingMessage message, NetDeliveryMethod method)
        {
            if (ConnectionStatus != NetConnectionStatus.Connected)
            {
                return NetSendResult.FailedNotConnected;
            }

            byte[] payload = message.Data;
            var datagram = new byte[payload.Length + 1];
            datagram[0] = NetWire.Data;
            Buffer.BlockCopy(payload, 0, datagram, 1, payload.Length);
            sendQueue.Enqueue(datagram);
            return NetSendResult.Queued;
        }

        /// <summary>
        /// Lidgren's network thread sends queued messages by itself, and FlushSendQueue only
        /// hurries that. In this stub, datagrams queued by SendMessage leave only when
        /// FlushSendQueue is called, so a caller that never flushes sends nothing.
        /// </summary>
        public void FlushSendQueue()
        {
            UdpClient socket = udp;
            while (sendQueue.TryDequeue(out byte[] datagram))
            {
                if (socket == null)
                {
                    continue;
                }

                try
                {
                    socket.Send(datagram, datagram.Length, remote);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    Report(NetIncomingMessageType.ErrorMessage, "send failed: " + e.Message);
                }
            }
        }

        public void Disconnect(string byeMessage)
        {
            lock (statusLock)
            {
                if (connectionStatus == NetConnectionStatus.Disconnected || connectionStatus == NetConnectionStatus.Disconnecting)
                {
                    return;
                }
            }

            SetStatus(NetConnectionStatus.Disconnecting, byeMessage);
            SendControl(NetWire.Disconnect, byeMessage);
            Close(byeMessage);
        }

        // Lidgren: disconnects and stops the peer; it must be started again before a connect.
        public void Shutdown(string bye)
        {
            Disconnect(bye);
            running?.Cancel();
            running = null;
        }

        // Private methods ////

        private static IPAddress ResolveAddress(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress parsed))
            {
                return parsed;
            }

            IPAddress[] addresses = Dns.GetHostAddresses(host);
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address;
                }
            }

            if (addresses.Length == 0)
            {
                throw new ArgumentException("Could not resolve host " + host);
            }

            return addresses[0];
        }

        private async Task ConnectLoopAsync(byte[] connectDatagram, CancellationToken token)
        {
            for (int attempt = 0; attempt < Configuration.MaximumHandshakeAttempts; attempt++)
            {
                if (ConnectionStatus != NetConnectionStatus.InitiatedConnect)
                {
                    return;
                }

                try
                {
                    await udp.SendAsync(connectDatagram, connectDatagram.Length, remote).ConfigureAwait(false);
                    await Task.Delay(TimeSpan.FromSeconds(Configuration.ResendHandshakeInterval), token).ConfigureAwait(false);
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (SocketException e)
                {
                    Report(NetIncomingMessageType.ErrorMessage, "connect failed: " + e.Message);
                }
            }

            if (ConnectionStatus == NetConnectionStatus.InitiatedConnect)
            {
                Close("Failed to establish connection - no response from remote host");
            }
        }

        private async Task ReceiveLoopAsync(UdpClient socket, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                UdpReceiveResult result;
                try
                {
                    result = await socket.ReceiveAsync(token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException e)
                {
                    // an ICMP port unreachable answer while nobody listens yet: keep listening
                    Report(NetIncomingMessageType.WarningMessage, "receive failed: " + e.Message);
                    continue;
                }

                byte[] datagram = result.Buffer;
                if (datagram.Length == 0)
                {
                    continue;
                }

                if (!result.RemoteEndPoint.Equals(remote))
                {
                    if (Configuration.IsMessageTypeEnabled(NetIncomingMessageType.UnconnectedData))
                    {
                        Enqueue(new NetIncomingMessage(NetIncomingMessageType.UnconnectedData, datagram, result.RemoteEndPoint));
                    }

                    continue;
                }

                switch (datagram[0])
                {
                    case NetWire.Approved:
                        if (ConnectionStatus == NetConnectionStatus.InitiatedConnect)
                        {
                            SetStatus(NetConnectionStatus.Connected, ReadReason(datagram, "Connected"));
                        }

                        break;
                    case NetWire.Data:
                        if (ConnectionStatus == NetConnectionStatus.Connected)
                        {
                            var payload = new byte[datagram.Length - 1];
                            Buffer.BlockCopy(datagram, 1, payload, 0, payload.Length);
                            Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, payload, result.RemoteEndPoint));
                        }

                        break;
                    case NetWire.Disconnect:
                        Close(ReadReason(datagram, "Disconnected by remote host"));
                        return;
                    default:
                        Report(NetIncomingMessageType.WarningMessage, "unknown datagram kind " + datagram[0]);
                        break;
                }
            }
        }

        private static string ReadReason(byte[] datagram, string fallback)
        {
            if (datagram.Length < 2)
            {
                return fallback;
            }

            try
            {
                using (var reader = new BinaryReader(new MemoryStream(datagram, 1, datagram.Length - 1), Encoding.UTF8))
                {
                    return reader.ReadString();
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is FormatException)
            {
                return fallback;
            }
        }

        private void SendControl(byte kind, string reason)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(kind);
                NetWire.WriteString(writer, reason);
            }

            byte[] datagram = stream.ToArray();
            try
            {
                udp?.Send(datagram, datagram.Length, remote);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private void Close(string reason)
        {
            SetStatus(NetConnectionStatus.Disconnected, reason);
            running?.Cancel();
            udp?.Dispose();
            udp = null;
            running = new CancellationTokenSource();
        }

        private void SetStatus(NetConnectionStatus status, string reason)
        {
            lock (statusLock)
            {
                if (connectionStatus == status)
                {
                    return;
                }

                connectionStatus = status;
            }

            Enqueue(NetIncomingMessage.Status(status, reason, remote));
        }

        private void Report(NetIncomingMessageType type, string text)
        {
            if (Configuration.IsMessageTypeEnabled(type))
            {
                Enqueue(NetIncomingMessage.Text(type, text));
            }
        }

        private void Enqueue(NetIncomingMessage message)
        {
            received.Enqueue(message);
            SendOrPostCallback callback = receivedCallback;
            if (callback == null)
            {
                return;
            }

            if (receivedContext != null)
            {
                receivedContext.Post(callback, this);
            }
            else
            {
                callback(this);
            }
        }
    }
}
