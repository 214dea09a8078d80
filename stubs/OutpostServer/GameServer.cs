// Stand-in for the Outpost backend (game server not rebuilt): the game server the client's TatamiClient connects to.
// TCP: a WebSocket (ws://host:port/, binary frames; the upgrade is answered here, the frames by .NET's server-side
// WebSocket, which also answers pings). UDP: the Lidgren stand-in's datagrams (1 Connect appId+hail -> 2 Approved;
// 3 Data; 4 Disconnect), used for the handshake token and, once the handshake proved it, for unreliable updates.
//
// Framing, both ways, little-endian as BinaryReader reads it: a frame is a batch, byte channel (1 reliable; 0 unreliable,
// then i32 protocol version), byte count, then count x (u16 message code + payload). Strings are 7-bit-length-prefixed
// UTF-8, a point three f32 (X, Y, Z). Codes are the client's ServerMessageCode / ClientMessageCode; the server sends one
// message per batch, so a payload a client handler does not read cannot shift the next message.
//
// Connection: HandshakeToken(str) -> the client's Lidgren peer connects and sends the token over UDP -> HandshakeResult(
// bool udpSupported) (false when no token came within the handshake timeout) -> the client's AuthRequest(i32 id, str
// token) -> AuthResult(bool). Then MatchmakingRequest starts a match (see Match) once the matchmaker's wait is over.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace OutpostServer
{
    internal enum ServerCode : ushort
    {
        HandshakeToken = 1, HandshakeResult = 2, AuthResult = 3, TCPFallback = 4, Ping = 5, Pong = 6,
        Cancel = 10, LevelInfo = 11, GameInfo = 12, MatchmakingComplete = 13, GameStart = 14, GameResume = 15,
        GameResult = 16, GameEnd = 17, BetResult = 18, InitialItemsDeployed = 19, SupplyTeamItemCountUpdate = 20,
        SupplyVictoryTimerStart = 21, SupplyVictoryTimerStop = 22, EventStart = 23, EventEnd = 24, EventWarning = 25, ActivateEvents = 26, QuestEvent = 27,
        TileDestroyed = 30, TileRegenerated = 31, ShrinkWarning = 32, Shrink = 33, ShrinkImpact = 34,
        MercenaryIn = 40, MercenaryOut = 41, MercenaryUpdate = 42, MercenaryDead = 43, MercenaryEffect = 44, MercenaryRespawn = 46,
        StartGuidingProjectile = 47, StopGuidingProjectile = 48, MercenaryFlareStatusChange = 49, DeploymentPosition = 50,
        MercenaryGrounded = 52, MercenaryEquipWeapon = 53, MercenaryItemCountUpdate = 54, UserMercenaryInfo = 55,
        ProjectileIn = 60, ProjectileOut = 61, ProjectileUpdate = 62, ProjectileImpact = 63, ProjectileSetTarget = 64,
        ItemIn = 70, ItemOut = 71, ItemUpdate = 72,
        WeaponFire = 80, WeaponIn = 81, WeaponOut = 82, WeaponUpdate = 83, WeaponSetTarget = 84, WeaponStartFiring = 85, WeaponStopFiring = 86,
        EntityVisibility = 90, EntityInteractionStart = 91, EntityInteractionStop = 92, ExplosionIn = 93, ExplosionImpact = 94,
        CrateIn = 110, CrateOut = 111, CrateUpdate = 112, CrateEnergyUpdate = 113, DropAlertIn = 114, DropAlertOut = 115,
        Chat = 120, TeamBet = 121, ActivateDeathBet = 122, DeathBet = 123, DeathBetResult = 124, ObserverCount = 125,
        EventVoteStart = 126, EventVoteEnd = 127, EventVoteCount = 128
    }

    internal enum ClientCode : ushort
    {
        Ping = 1, Pong = 2, AuthRequest = 3, MatchmakingRequest = 10, Ready = 11,
        UserControlUpdate = 20, UserJoystickControlUpdate = 21, UserInputFire = 22, UserInputFireUpdate = 23,
        CameraTargetPosition = 24, DeploymentPosition = 25,
        ObserverStart = 30, ObserverEnd = 31, DeathBet = 32, EventTrigger = 33, EventVote = 34
    }

    // One server message: its code and payload
    internal sealed class Message
    {
        private readonly MemoryStream stream = new MemoryStream();

        public Message(ServerCode code)
        {
            Code = code;
            Writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public ServerCode Code { get; }
        public BinaryWriter Writer { get; }

        public Message Byte(byte v) { Writer.Write(v); return this; }
        public Message Bool(bool v) { Writer.Write(v); return this; }
        public Message Int(int v) { Writer.Write(v); return this; }
        public Message UInt(uint v) { Writer.Write(v); return this; }
        public Message Long(long v) { Writer.Write(v); return this; }
        public Message Float(float v) { Writer.Write(v); return this; }
        public Message Str(string v) { Writer.Write(v ?? string.Empty); return this; }
        public Message Point(float x, float y, float z) { Writer.Write(x); Writer.Write(y); Writer.Write(z); return this; }

        // The message as a one-message batch of a channel
        public byte[] Frame(bool reliable)
        {
            Writer.Flush();
            var frame = new MemoryStream();
            using (var w = new BinaryWriter(frame))
            {
                w.Write(reliable ? (byte)1 : (byte)0);
                if (!reliable)
                {
                    w.Write(1);   // protocol version
                }

                w.Write((byte)1);
                w.Write((ushort)Code);
                w.Write(stream.ToArray());
            }

            return frame.ToArray();
        }
    }

    internal sealed class Connection
    {
        private readonly GameServer server;
        private readonly WebSocket socket;
        private readonly Channel<byte[]> outgoing = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });

        public Connection(GameServer server, WebSocket socket)
        {
            this.server = server;
            this.socket = socket;
            HandshakeToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        }

        public string HandshakeToken { get; }
        public bool HandshakeDone { get; set; }
        public IPEndPoint UdpEndPoint { get; set; }
        public User User { get; set; }
        public Match Match { get; set; }
        public bool Open => socket.State == WebSocketState.Open;

        public void Send(Message message) => outgoing.Writer.TryWrite(message.Frame(true));

        // Updates go over UDP when the handshake proved it works, else over the WebSocket on the unreliable channel
        public void SendUnreliable(Message message)
        {
            IPEndPoint udp = UdpEndPoint;
            if (udp != null)
            {
                server.SendUdpData(udp, message.Frame(false));
            }
            else
            {
                outgoing.Writer.TryWrite(message.Frame(false));
            }
        }

        public void Close() => outgoing.Writer.TryComplete();

        public async Task RunAsync(Action<Connection, BinaryReader> onMessage)
        {
            Task sending = SendLoopAsync();
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }

                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    if (result.MessageType != WebSocketMessageType.Binary || data.Length < 2)
                    {
                        continue;
                    }

                    try
                    {
                        using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                        {
                            reader.ReadByte();   // channel
                            int count = reader.ReadByte();
                            for (int i = 0; i < count; i++)
                            {
                                onMessage(this, reader);
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        Console.Error.WriteLine("[game] truncated client message");
                    }
                    catch (Exception e) when (!(e is WebSocketException))
                    {
                        Console.Error.WriteLine("[game] client message failed: " + e);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is EndOfStreamException || e is ObjectDisposedException)
            {
            }
            finally
            {
                outgoing.Writer.TryComplete();
                try
                {
                    await sending.ConfigureAwait(false);
                }
                catch (Exception)
                {
                }

                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    try
                    {
                        using (var timeout = new CancellationTokenSource(1000))
                        {
                            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", timeout.Token).ConfigureAwait(false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                socket.Dispose();
            }
        }

        private async Task SendLoopAsync()
        {
            while (await outgoing.Reader.WaitToReadAsync().ConfigureAwait(false))
            {
                while (outgoing.Reader.TryRead(out byte[] frame))
                {
                    await socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None).ConfigureAwait(false);
                }
            }

            // the server is done with the client: close the socket (the client answers the close frame)
            if (socket.State == WebSocketState.Open)
            {
                using (var timeout = new CancellationTokenSource(1000))
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "game over", timeout.Token).ConfigureAwait(false);
                }
            }
        }
    }

    internal sealed class GameServer : IDisposable
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly Backend backend;
        private readonly TcpListener listener;
        private readonly UdpClient udp;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly ConcurrentDictionary<Connection, bool> connections = new ConcurrentDictionary<Connection, bool>();
        private readonly ConcurrentDictionary<IPEndPoint, bool> udpPeers = new ConcurrentDictionary<IPEndPoint, bool>();

        // The match started last (tests reach its model through it)
        internal Match LastMatch { get; private set; }

        public GameServer(Backend backend, IPAddress address, int tcpPort, int udpPort)
        {
            this.backend = backend;
            listener = new TcpListener(address, tcpPort);
            listener.Start();
            try
            {
                udp = new UdpClient(new IPEndPoint(address, udpPort));
            }
            catch
            {
                listener.Stop();
                throw;
            }

            TcpEndPoint = (IPEndPoint)listener.LocalEndpoint;
            UdpEndPoint = (IPEndPoint)udp.Client.LocalEndPoint;
            Task.Run(() => HttpServer.AcceptLoopAsync(listener, stop.Token, ServeAsync));
            Task.Run(UdpLoopAsync);
        }

        public IPEndPoint TcpEndPoint { get; }
        public IPEndPoint UdpEndPoint { get; }
        public Backend Backend => backend;

        public void Dispose()
        {
            stop.Cancel();
            listener.Stop();
            udp.Dispose();
            foreach (Connection connection in connections.Keys)
            {
                connection.Match?.Stop();
                connection.Close();
            }
        }

        public void Log(string line)
        {
            if (backend.Options.Verbose)
            {
                Console.WriteLine("[game] " + line);
            }
        }

        // WebSocket ///////////////////////////////////////////////////////////////////////////////////////////////////

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                HttpRequest upgrade;
                try
                {
                    upgrade = await HttpServer.ReadRequestAsync(stream, stop.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                string key = upgrade?.Header("Sec-WebSocket-Key");
                if (upgrade == null || key == null || !string.Equals(upgrade.Header("Upgrade"), "websocket", StringComparison.OrdinalIgnoreCase))
                {
                    await HttpServer.WriteResponseAsync(stream, HttpResponse.Text("WebSocket only", 400), true).ConfigureAwait(false);
                    return;
                }

                string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
                byte[] head = Encoding.ASCII.GetBytes(
                    "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(head, 0, head.Length).ConfigureAwait(false);

                WebSocket socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = TimeSpan.Zero });
                var connection = new Connection(this, socket);
                connections[connection] = true;
                Log($"connection from {client.Client.RemoteEndPoint}");

                connection.Send(new Message(ServerCode.HandshakeToken).Str(connection.HandshakeToken));
                _ = HandshakeTimeoutAsync(connection);
                await connection.RunAsync(OnMessage).ConfigureAwait(false);

                connections.TryRemove(connection, out _);
                connection.Match?.PlayerLeft(connection);
                Log("connection closed");
            }
        }

        // The matchmaker looks for other players for MatchmakingTime seconds, then fills the teams with bots
        private async Task MatchmakeAsync(Connection connection, GameModeCode mode, GameUserModeCode userMode, string classId)
        {
            await Task.Delay(TimeSpan.FromSeconds(backend.Data.Rules.Match.MatchmakingTime), stop.Token).ConfigureAwait(false);
            if (connection.Open)
            {
                connection.Match = LastMatch = new Match(this, connection, mode, userMode, classId);
            }
        }

        // Without the token over UDP in time, the connection goes on over TCP alone
        private async Task HandshakeTimeoutAsync(Connection connection)
        {
            await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, backend.Data.Rules.Match.HandshakeTimeout))).ConfigureAwait(false);
            CompleteHandshake(connection, null);
        }

        private void CompleteHandshake(Connection connection, IPEndPoint udpEndPoint)
        {
            lock (connection)
            {
                if (connection.HandshakeDone)
                {
                    return;
                }

                connection.HandshakeDone = true;
                connection.UdpEndPoint = udpEndPoint;
            }

            Log($"handshake done, UDP {(udpEndPoint != null ? "supported" : "not supported")}");
            connection.Send(new Message(ServerCode.HandshakeResult).Bool(udpEndPoint != null));
        }

        private void OnMessage(Connection connection, BinaryReader reader)
        {
            var code = (ClientCode)reader.ReadUInt16();
            switch (code)
            {
                case ClientCode.Ping:
                    connection.Send(new Message(ServerCode.Pong));
                    return;
                case ClientCode.Pong:
                    return;
                case ClientCode.AuthRequest:
                {
                    int id = reader.ReadInt32();
                    string token = reader.ReadString();
                    lock (backend.Users.Lock)
                    {
                        User user = backend.Users.Get((uint)id);
                        connection.User = user != null && user.Token == token && !user.Banned ? user : null;
                    }

                    Log($"auth user {id}: {connection.User != null}");
                    connection.Send(new Message(ServerCode.AuthResult).Bool(connection.User != null));
                    return;
                }
                case ClientCode.MatchmakingRequest:
                {
                    var mode = (GameModeCode)reader.ReadByte();
                    var userMode = (GameUserModeCode)reader.ReadByte();
                    string classId = reader.ReadString();
                    if (connection.User == null || connection.Match != null ||
                        (mode != GameModeCode.Supply && mode != GameModeCode.Survival) || userMode == GameUserModeCode.Ghost)
                    {
                        connection.Send(new Message(ServerCode.Cancel));
                        return;
                    }

                    _ = MatchmakeAsync(connection, mode, userMode, classId);
                    return;
                }
            }

            if (connection.Match != null)
            {
                connection.Match.OnMessage(connection, code, reader);
            }
            else
            {
                SkipPayload(code, reader);
            }
        }

        // Reads the payload of a client message that nothing handles, so the next message of the batch can be read
        public static void SkipPayload(ClientCode code, BinaryReader reader)
        {
            switch (code)
            {
                case ClientCode.UserControlUpdate: reader.ReadBytes(2); break;
                case ClientCode.UserJoystickControlUpdate: reader.ReadBytes(4); break;
                case ClientCode.UserInputFire: reader.ReadBytes(2 + 12); break;
                case ClientCode.UserInputFireUpdate: reader.ReadBytes(1 + 12); break;
                case ClientCode.CameraTargetPosition: reader.ReadBytes(12); break;
                case ClientCode.DeploymentPosition: case ClientCode.EventTrigger: reader.ReadBytes(12); break;
                case ClientCode.ObserverStart: case ClientCode.ObserverEnd: case ClientCode.DeathBet: case ClientCode.EventVote: reader.ReadBytes(4); break;
            }
        }

        // UDP (the Lidgren stand-in's datagrams) //////////////////////////////////////////////////////////////////////

        private async Task UdpLoopAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult result;
                try
                {
                    result = await udp.ReceiveAsync(stop.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                try
                {
                    OnDatagram(result.Buffer, result.RemoteEndPoint);
                }
                catch (Exception e) when (e is EndOfStreamException || e is IOException || e is FormatException)
                {
                }
            }
        }

        private void OnDatagram(byte[] datagram, IPEndPoint from)
        {
            if (datagram.Length == 0)
            {
                return;
            }

            using (var reader = new BinaryReader(new MemoryStream(datagram, 1, datagram.Length - 1), Encoding.UTF8))
            {
                switch (datagram[0])
                {
                    case 1:   // Connect: app id, hail
                        if (reader.ReadString() != "Outpost")
                        {
                            SendUdpControl(from, 4, "wrong application");
                            return;
                        }

                        udpPeers[from] = true;
                        SendUdpControl(from, 2, "Connected");
                        return;
                    case 3:   // Data: the handshake token (the client sends nothing else over UDP)
                        if (!udpPeers.ContainsKey(from))
                        {
                            return;
                        }

                        string token = reader.ReadString();
                        foreach (Connection connection in connections.Keys)
                        {
                            if (connection.HandshakeToken == token)
                            {
                                CompleteHandshake(connection, from);
                            }
                        }

                        return;
                    case 4:   // Disconnect
                        udpPeers.TryRemove(from, out _);
                        foreach (Connection connection in connections.Keys)
                        {
                            if (from.Equals(connection.UdpEndPoint))
                            {
                                connection.UdpEndPoint = null;
                            }
                        }

                        return;
                }
            }
        }

        private void SendUdpControl(IPEndPoint to, byte kind, string reason)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(kind);
                writer.Write(reason);
            }

            SendUdp(to, stream.ToArray());
        }

        public void SendUdpData(IPEndPoint to, byte[] payload)
        {
            var datagram = new byte[payload.Length + 1];
            datagram[0] = 3;
            Buffer.BlockCopy(payload, 0, datagram, 1, payload.Length);
            SendUdp(to, datagram);
        }

        private void SendUdp(IPEndPoint to, byte[] datagram)
        {
            try
            {
                udp.Send(datagram, datagram.Length, to);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }
    }

    // The client's GameMode and GameUserMode, as sent in the matchmaking request
    internal enum GameModeCode : byte { None = 0, Supply = 1, Survival = 2, Tutorial = 3 }

    internal enum GameUserModeCode : byte { Player = 0, Observer = 1, Ghost = 2 }
}
