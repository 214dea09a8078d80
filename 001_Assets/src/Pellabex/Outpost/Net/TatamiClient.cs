/*
 * Connects to a game server over two transports: a BestHTTP WebSocket for reliable traffic and a
 * Lidgren NetClient over UDP for the unreliable channel. A state machine drives the handshake.
 * Connect opens the WebSocket, the server sends a token over it, and that token starts the UDP
 * client. Once UDP reports Connected, a 100 ms timer resends the token over UDP until a
 * HandshakeResult arrives, and then Connected is raised. Frames from either transport begin with a
 * channel byte, then a count byte, then messages keyed by a ushort type, which are handed in order
 * to MessageReceived on a shared reader. A per-tick update samples WebSocket latency for averaging
 * and high-latency events, and Close, Dispose, app quit and socket closure tear down the timer,
 * update callback and UDP client.
 */
using BestHTTP.WebSocket;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Time;
using Pellabex.Senso.Model.Net;
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Timer = System.Threading.Timer;

namespace Pellabex.Outpost.Net {

    public class TatamiClient {

        #region Default data

        /// <summary>
        /// Prebuilt message payloads, so sending a common input needs no allocation;
        /// CacheMessageData overwrites any entry already stored under the same key.
        /// </summary>
        private readonly Dictionary<CachedMessageKey, byte[]> messageDataCache = new Dictionary<CachedMessageKey, byte[]>();

        #endregion

        #region Default configuration

        /// <summary>
        /// Guards handshakeTimer, which is created and stopped from the UDP callback, TCP handlers
        /// and Close, while its callback runs on a thread-pool thread.
        /// </summary>
        private readonly object handshakeTimerLock = new object();
        /// <summary>
        /// Default only: the constructor replaces it with the configured value, and ProcessLatency
        /// compares each latency sample against it.
        /// </summary>
        private readonly int badConnectionPingThreshold = 200;
        /// <summary>
        /// Number of above-threshold latency samples needed before HighLatencyStarted is raised;
        /// the constructor replaces it with the configured value.
        /// </summary>
        private readonly int highLatencyCounterThreshold = 10;
        private readonly int pingTimeout = 10000;

        #endregion

        #region Events

        public const string EventDisconnected = "TatamiClient.EventDisconnected";

        /// <summary>
        /// Raised by SwitchState only when the state actually changes.
        /// </summary>
        public delegate void StateChangedEventHandler(TatamiClient source, TatamiClientState state);

        public delegate void ErrorEventHandler(TatamiClient source, string error);

        public delegate void ConnectedEventHandler(TatamiClient source);

        /// <summary>
        /// The forced flag is true when the socket closed with any code other than 1000, or closed
        /// after an error.
        /// </summary>
        public delegate void DisconnectedEventHandler(TatamiClient source, bool forced);
        
        public delegate void MessageReceivedEventHandler(TatamiClient source, ushort type, BinaryReader reader);

        public delegate void MessageBatchStartedEventHandler(TatamiClient source, int messageCount, bool reliable);

        public delegate void MessageBatchFinishedEventHandler(TatamiClient source, bool reliable);

        public delegate void AuthenticationResultEventHandler(TatamiClient source, bool authenticated);

        public delegate void HighLatencyEventHandler(TatamiClient source);

        public event StateChangedEventHandler StateChanged;
        public event ErrorEventHandler Error;
        public event ConnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;
        public event MessageReceivedEventHandler MessageReceived;
        public event MessageBatchStartedEventHandler MessageBatchStarted;
        public event MessageBatchFinishedEventHandler MessageBatchFinished;
        public event AuthenticationResultEventHandler AuthenticationResult;
        public event HighLatencyEventHandler HighLatencyStarted;
        public event HighLatencyEventHandler HighLatencyFinished;

        #endregion

        private WebSocket tcpClient;
        private int tcpPort;

        private int udpPort;
        private string udpAddress;
        private IPEndPoint udpIPEndPoint;
        private NetClient udpClient;

        /// <summary>
        /// Set when a TCPFallback message arrives in a reliable batch.
        /// </summary>
        private bool falledBackToTCP;

        /// <summary>
        /// Token string received over TCP in HandshakeToken; the handshake timer resends it over
        /// UDP until HandshakeResult stops the timer.
        /// </summary>
        private string sHandshakeToken;
        private byte[] handshakeToken;
        private Timer handshakeTimer;

        /// <summary>
        /// Counts latency samples above badConnectionPingThreshold; it is reset only when a
        /// high-latency period ends.
        /// </summary>
        private int highLatencyCounter;
        private bool isHighLatency;

        /// <summary>
        /// Running count and sum of every latency sample taken while AverageLatencyProcessEnabled
        /// is true; they are never cleared.
        /// </summary>
        private int averageLatencyCount;
        private double averageLatencyTotal;

        #region Properties

        public TatamiClientState State { get; private set; }

        /// <summary>
        /// Set from the boolean in the server's HandshakeResult message.
        /// </summary>
        public bool IsUdpSupported { get; private set; }

        /// <summary>
        /// Set by Close, Dispose and socket closure; nothing here sets it back to false.
        /// </summary>
        public bool Closed { get; private set; }

        public string Host { get; private set; }

        public int HighLatencyCount { get; private set; }

        public double AverageLatency { get; private set; }
        /// <summary>
        /// While true, every update adds a sample to the running average; turning it off freezes
        /// AverageLatency, and turning it on again continues from the old totals.
        /// </summary>
        public bool AverageLatencyProcessEnabled;

        /// <summary>
        /// Static, so enabling it turns on high-latency detection for every client instance at
        /// once.
        /// </summary>
        public static bool BadConnectionEnabled { get; private set; }

        #endregion

        /// <summary>
        /// The configured thresholds override the field defaults before any latency is processed.
        /// </summary>
        public TatamiClient() {
            badConnectionPingThreshold = ConfigManager.Config.BadConnectionPingThreshold;
            highLatencyCounterThreshold = ConfigManager.Config.HighLatencyCounterThreshold;

            // we predefine all the input messages when TatamiClient is created
            // to avoid allocations while the user is playing
            CacheMessageData(CachedMessageKey.Ping, TatamiMessage.GetPingMessage());
            // Each key is stored with the payload built for it, so SendReliable(key) can send it
            // without building a message.
            CacheMessageData(CachedMessageKey.Pong, TatamiMessage.GetPongMessage());
            CacheMessageData(CachedMessageKey.Ready, TatamiMessage.GetReadyMessage());
            CacheMessageData(CachedMessageKey.LeftDown, TatamiMessage.GetUserControlUpdateMessage(1, 1));
            CacheMessageData(CachedMessageKey.LeftUp, TatamiMessage.GetUserControlUpdateMessage(1, 2));
            CacheMessageData(CachedMessageKey.RightDown, TatamiMessage.GetUserControlUpdateMessage(2, 1));
            CacheMessageData(CachedMessageKey.RightUp, TatamiMessage.GetUserControlUpdateMessage(2, 2));
        }

        /// <summary>
        /// Only valid from Idle; a failed address lookup returns before the update callback is
        /// registered or the state changes, so the client stays Idle.
        /// </summary>
        public void Connect(string host, int tcpPort, int udpPort) {
            Host = host;
            this.tcpPort = tcpPort;
            this.udpPort = udpPort;

            if (State != TatamiClientState.Idle) {
                LogWarning($"[{nameof(TatamiClient)}.{nameof(Connect)}] wrong state {State}");
                return;
            }

            Log($"[{nameof(TatamiClient)}.{nameof(Connect)}] connecting to {host}:{tcpPort} via TCP and {host}:{udpPort} via UDP");

            if (!ProcessHost()) {
                return;
            }

            // From here OnUpdate samples latency on every tick until Close or socket closure
            // unregisters it.
            TimeManager.RegisterUpdateCallback(OnUpdate);

            // The ping thread keeps traffic flowing, and CloseAfterNoMesssage closes the socket
            // when nothing arrives within the configured PingTimeout milliseconds.
            tcpClient = new WebSocket(new Uri($"ws://{host}:{tcpPort}")) {
                StartPingThread = true,
                CloseAfterNoMesssage = TimeSpan.FromMilliseconds(ConfigManager.Config.PingTimeout)
            };
            tcpClient.OnOpen += OnTcpClientOpen;
            tcpClient.OnError += OnTcpClientError;
            tcpClient.OnErrorDesc += OnTcpClientErrorDesc;
            tcpClient.OnMessage += OnTcpClientMessage;
            tcpClient.OnBinary += OnTcpClientBinary;
            tcpClient.OnClosed += OnTcpClientClosed;
            tcpClient.Open();

            // The client moves to Connecting right after Open; OnTcpClientOpen then advances it to
            // waiting for the handshake token.
            SwitchState(TatamiClientState.Connecting);
        }

        /// <summary>
        /// Runs only after the HandshakeToken message arrives over TCP. The UDP handshake timer
        /// starts later, when the StatusChanged message reports Connected.
        /// </summary>
        private void InitUdpClient() {
            // NetPeerConfiguration is a class that holds configuration options for the various NetPeers.
            // "Outpost" is the uniquely identified - also known as "application id".
            // Will require the server to be configured with the exact same pre-shared string - string comparison is case sensitive.
            var config = new NetPeerConfiguration("Outpost");
            // Turns on extra incoming message types that OnUdpClientReceivedMessage can read from
            // the queue.
            config.SetMessageTypeEnabled(NetIncomingMessageType.DiscoveryResponse, true);
            config.SetMessageTypeEnabled(NetIncomingMessageType.Error, true);
            config.SetMessageTypeEnabled(NetIncomingMessageType.ErrorMessage, true);
            config.SetMessageTypeEnabled(NetIncomingMessageType.UnconnectedData, true);
            config.EnableUPnP = true;

            udpClient = new NetClient(config);
            // Registering with OutpostApp.SynchronizationContext makes Lidgren invoke
            // OnUdpClientReceivedMessage through that context rather than on its network thread.
            udpClient.RegisterReceivedCallback(OnUdpClientReceivedMessage, OutpostApp.SynchronizationContext);

            // Create an outgoing message.
            var outgoing = udpClient.CreateMessage("Hi");

            // Start the client
            udpClient.Start();

            // Connect the client to the given ip address and port.
            // If the server does not allow the connection, the reason will arrive in the
            // StatusChanged message with a reason of "Disapproved" and an optional custom message.
            udpClient.Connect(Host, udpPort, outgoing);
        }

        /// <summary>
        /// Subscribing to Quit here makes an application quit call Close; the subscription is
        /// removed in OnTcpClientClosed.
        /// </summary>
        private void OnTcpClientOpen(WebSocket websocket) {
            TatamiClient.Log($"[{nameof(TatamiClient)}.{nameof(OnTcpClientOpen)}]");
            OutpostApp.Instance.Quit += OutpostAppOnQuit;
            SwitchState(TatamiClientState.WaitingHandshakeTokenViaTcp);
        }

        /// <summary>
        /// Error always receives the exception text, or an empty string when there is none.
        /// Disconnected (forced) is raised only when the socket is no longer open.
        /// </summary>
        private void OnTcpClientError(WebSocket websocket, Exception exception) {
            var sExceptionMessage = (exception != null) ? exception.Message : string.Empty;
            var sInternalMessage = string.Empty;
            if ((websocket != null) && (websocket.InternalRequest != null) && (websocket.InternalRequest.Response != null)) {
                sInternalMessage = $"status code from server: {websocket.InternalRequest.Response.StatusCode} and message: {websocket.InternalRequest.Response.Message}";
            }
            TatamiClient.LogError($"[{nameof(TatamiClient)}.{nameof(OnTcpClientError)}] error {sExceptionMessage}:{sInternalMessage}");

            Error?.Invoke(this, sExceptionMessage);

            if ((tcpClient != null) && (tcpClient.IsOpen == false)) {
                Disconnected?.Invoke(this, true);
                EventManager.Dispatch(this, EventDisconnected, true);
            }
        }

        /// <summary>
        /// Only logs the description; state and events are left to OnTcpClientError and
        /// OnTcpClientClosed.
        /// </summary>
        private void OnTcpClientErrorDesc(WebSocket websocket, string reason) {
            TatamiClient.LogError($"[{nameof(TatamiClient)}.{nameof(OnTcpClientErrorDesc)}] error {reason}");
        }

        private void OnTcpClientMessage(WebSocket websocket, string message) {
        }

        /// <summary>
        /// Frame layout: a channel byte, then for channel 0 an int32 protocol version, then a count
        /// byte and the messages. Channel 2 frames are ignored, and any other value is logged as a
        /// protocol error.
        /// </summary>
        private void OnTcpClientBinary(WebSocket websocket, byte[] data) {
            if (data != null) {
                var stream = new MemoryStream(data);
                var binaryReader = new BinaryReader(stream);
                var firstByte = binaryReader.ReadByte();

                switch (firstByte) {
                    // unreliable
                    case 0:
                        // The version is read only to move the reader past it, so
                        // ProcessUnreliableMessage starts at the count byte.
                        var unreliableProtocolVersion = binaryReader.ReadInt32();
                        ProcessUnreliableMessage(binaryReader);
                        break;
                    // reliable
                    case 1:
                        ProcessReliableMessage(binaryReader);
                        break;
                    case 2:
                        break;

                    default:
                        TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(OnTcpClientBinary)}] protocol error with firstByte {firstByte} in TCP data");
                        break;
                }
            }
        }

        /// <summary>
        /// Final teardown path for every connection: it unhooks the socket handlers, stops the
        /// timer, update callback and UDP client, then reports the disconnect.
        /// </summary>
        private void OnTcpClientClosed(WebSocket websocket, ushort code, string message) {
            TatamiClient.Log($"[{nameof(TatamiClient)}.{nameof(OnTcpClientClosed)}] with code {code} and message {message}");
            try {
                if (tcpClient != null) {
                    tcpClient.OnOpen -= OnTcpClientOpen;
                    tcpClient.OnError -= OnTcpClientError;
                    tcpClient.OnErrorDesc -= OnTcpClientErrorDesc;
                    tcpClient.OnMessage -= OnTcpClientMessage;
                    tcpClient.OnBinary -= OnTcpClientBinary;
                    tcpClient.OnClosed -= OnTcpClientClosed;
                }
            } catch (Exception ex) {
                TatamiClient.Log($"[{nameof(TatamiClient)}.{nameof(OnTcpClientClosed)}] exception {ex.Message}");
            }
            
            Closed = true;
            OutpostApp.Instance.Quit -= OutpostAppOnQuit;
            TimeManager.UnregisterUpdateCallback(OnUpdate);
            StopHandshakeTimer();
            DisposeUdpClient();
            // Code 1000 is the WebSocket normal closure, so only that reports forced as false; for
            // example, code 1006 gives forced true.
            Disconnected?.Invoke(this, !(code == 1000));
            EventManager.Dispatch(this, EventDisconnected, !(code == 1000));
        }

        /// <summary>
        /// Resolves Host and keeps the first IPv4 or IPv6 address for the UDP endpoint. It returns
        /// false and raises Error only when DNS returns no addresses at all.
        /// </summary>
        private bool ProcessHost() {
            // Find appropriate IPAddress with InterNetwork or InterNetworkV6, to prevent a WSA Unsupported protocol error
            var addresses = Dns.GetHostAddresses(Host);
            foreach (var address in addresses) {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) {
                    udpAddress = address.ToString();
                    udpIPEndPoint = new IPEndPoint(address, udpPort);
                    break;
                }
            }

            // If no IPAddress with InterNetwork or InterNetworkV6, use first if it exists
            if (udpIPEndPoint is null) {
                // Falls back to the first address of any family; a second lookup is done here, and
                // its result is used.
                if (Dns.GetHostAddresses(Host).Length > 0) {
                    var firstAddress = Dns.GetHostAddresses(Host)[0];
                    udpAddress = firstAddress.ToString();
                    udpIPEndPoint = new IPEndPoint(firstAddress, udpPort);
                    TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(ProcessHost)}] no {nameof(System.Net.Sockets.AddressFamily.InterNetwork)} or {nameof(System.Net.Sockets.AddressFamily.InterNetworkV6)} address was found");
                } else {
                    Error?.Invoke(this, $"[{nameof(TatamiClient)}.{nameof(ProcessHost)}] no addresses were found");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks the client closed even when it is Idle, and in that case returns without touching
        /// the transports. It does not raise Disconnected itself; that comes from
        /// OnTcpClientClosed. The state is left unchanged.
        /// </summary>
        public void Close() {
            Closed = true;

            if (State == TatamiClientState.Idle) {
                LogWarning($"[{nameof(TatamiClient)}.{nameof(Close)}] wrong state {State}");
                return;
            }

            TimeManager.UnregisterUpdateCallback(OnUpdate);
            StopHandshakeTimer();

            // Close is asked of the socket only while it is open, and the handler unhooking
            // happens in OnTcpClientClosed.
            if (tcpClient != null && tcpClient.IsOpen) {
                tcpClient.Close();
            }

            DisposeUdpClient();
        }

        /// <summary>
        /// Drains every queued Lidgren message in one call and recycles each one after it is
        /// handled.
        /// </summary>
        private void OnUdpClientReceivedMessage(object netClient) {
            NetIncomingMessage im;

            while ((im = udpClient.ReadMessage()) != null) {
                switch (im.MessageType) {
                    case NetIncomingMessageType.ErrorMessage:
                        var errorMsg = im.ReadString();
                        TatamiClient.LogError($"[{nameof(TatamiClient)}.{nameof(OnUdpClientReceivedMessage)}] error {errorMsg}");
                        break;

                    case NetIncomingMessageType.WarningMessage:
                        var warningMsg = im.ReadString();
                        TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(OnUdpClientReceivedMessage)}] warning {warningMsg}");
                        break;

                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage:
                        var debugMsg = im.ReadString();
                        break;

                    case NetIncomingMessageType.StatusChanged:
                        // StatusChanged messages carry the status as a byte followed by a reason
                        // string.
                        var status = (NetConnectionStatus)im.ReadByte();
                        var reason = im.ReadString();
                        TatamiClient.Log($"[{nameof(TatamiClient)}.{nameof(OnUdpClientReceivedMessage)}] status changed to {status} with reason {reason}");
                        // The handshake timer starts only on Connected and only while the client
                        // has not been returned to Idle.
                        if ((status == NetConnectionStatus.Connected) && (State != TatamiClientState.Idle)) {
                            StartHandshakeTimer();
                        }

                        break;

                    case NetIncomingMessageType.Data:
                        // The data is cloned because the message is recycled at the end of this
                        // loop iteration, while the reader is used later by the posted callback.
                        var stream = new MemoryStream((byte[])im.Data.Clone());
                        var binaryReader = new BinaryReader(stream);
                        var firstByte = binaryReader.ReadByte();

                        switch (firstByte) {
                            // unreliable
                            case 0:
                                var unreliableProtocolVersion = binaryReader.ReadInt32();
                                // Processing is posted, so it runs after this drain loop on the
                                // synchronization context; the version int has already been
                                // skipped.
                                OutpostApp.SynchronizationContext.Post(_ => { ProcessUnreliableMessage(binaryReader); }, null);
                                break;

                            // reliable
                            case 1:
                                OutpostApp.SynchronizationContext.Post(_ => { ProcessReliableMessage(binaryReader); }, null);
                                break;

                            default:
                                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(OnUdpClientReceivedMessage)}] protocol error with firstByte {firstByte} in UDP data");
                                break;
                        }

                        break;
                }

                udpClient.Recycle(im);
            }
        }

        private void OutpostAppOnQuit(OutpostApp source) {
            Close();
        }

        /// <summary>
        /// Stopping first keeps a repeated Connected status from leaving two timers running. Due
        /// time 0 sends the token at once, then every 100 ms.
        /// </summary>
        private void StartHandshakeTimer() {
            TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(StartHandshakeTimer)}]");

            StopHandshakeTimer();

            lock (handshakeTimerLock) {
                handshakeTimer = new Timer(HandshakeTimerCallback, null, 0, 100);
            }
        }

        private void StopHandshakeTimer() {
            lock (handshakeTimerLock) {
                if (handshakeTimer == null) {
                    return;
                }

                // Change(-1, -1) stops further callbacks before disposal; a callback already
                // running can still complete its send.
                handshakeTimer.Change(-1, -1);
                handshakeTimer.Dispose();
                handshakeTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and sends the token string over UDP; udpClient already
        /// exists, because the timer starts only from its StatusChanged message.
        /// </summary>
        private void HandshakeTimerCallback(object state) {
            SendUnreliable(sHandshakeToken);
        }

        /// <summary>
        /// Switching to Authenticating first means the AuthResult reply finds the client in an
        /// expected state. The send itself passes SendReliable's state check.
        /// </summary>
        public void SendAuthRequest(int id, string token) {
            SwitchState(TatamiClientState.Authenticating);
            SendReliable(TatamiMessage.GetAuthRequestMessage(id, token));
        }

        public void CacheMessageData(CachedMessageKey key, byte[] data) {
            messageDataCache[key] = data;
        }

        /// <summary>
        /// A missing key is logged and the send is skipped.
        /// </summary>
        public void SendReliable(CachedMessageKey key) {
            if (!messageDataCache.ContainsKey(key)) {
                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.SendBinaryCacheMessage] missing cached message with key {key}");
                return;
            }

            SendReliable(messageDataCache[key]);
        }

        /// <summary>
        /// Sends a binary frame over the WebSocket; it is rejected in Idle and Connecting, so it
        /// works from WaitingHandshakeTokenViaTcp onward.
        /// </summary>
        public void SendReliable(byte[] data) {
            if (State == TatamiClientState.Idle || State == TatamiClientState.Connecting) {
                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.SendBinary] wrong state {State}");
                return;
            }

            if (tcpClient != null && tcpClient.IsOpen) {
                tcpClient.Send(data);
            } else {
                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(SendReliable)}] null or closed tcpClient");
            }
        }

        /// <summary>
        /// Precondition: udpClient must exist, and it is created only when the HandshakeToken
        /// message arrives. Flushing right away puts the packet on the wire without waiting for
        /// Lidgren's send loop.
        /// </summary>
        public void SendUnreliable(string data)
        {
            var outgoing = udpClient.CreateMessage(data);
            udpClient.SendMessage(outgoing, NetDeliveryMethod.ReliableUnordered);
            udpClient.FlushSendQueue();
        }

        /// <summary>
        /// Same precondition as the string overload; the message is sized to the payload length
        /// before the bytes are written.
        /// </summary>
        public void SendUnreliable(byte[] data) {
            // Create an outgoing message.
            NetOutgoingMessage outgoing = udpClient.CreateMessage(data.Length);
            outgoing.Write(data);
            // Send packet to the server.
            udpClient.SendMessage(outgoing, NetDeliveryMethod.ReliableUnordered);
            // Flush all queued packets out to the network.
            udpClient.FlushSendQueue();
        }

        /// <summary>
        /// A request for the current state is logged and ignored, so StateChanged never fires twice
        /// in a row with the same value.
        /// </summary>
        private void SwitchState(TatamiClientState newState) {
            if (State == newState) {
                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.{nameof(SwitchState)}] trying to swith to current state {State}");
                return;
            }

            State = newState;

            StateChanged?.Invoke(this, State);
        }

        /// <summary>
        /// Called once per tick through TimeManager; latency is sampled only while the WebSocket is
        /// open.
        /// </summary>
        private void OnUpdate(float deltaTime) {
            if (tcpClient != null && tcpClient.IsOpen) {
                ProcessLatency(tcpClient.Latency);
            }
        }

        /// <summary>
        /// Reads a count byte (0 to 255), then for each message a ushort type. The known handshake
        /// and auth types consume their fields here before MessageReceived sees the reader. Every
        /// message, known or not, is forwarded, and listeners must read exactly its payload because
        /// the next type is read from the same position.
        /// </summary>
        private void ProcessReliableMessage(BinaryReader reader) {
            var count = reader.ReadByte();
            MessageBatchStarted?.Invoke(this, count, true);

            for (var i = 0; i < count; i++) {
                var type = reader.ReadUInt16();

                switch ((ServerMessageCode)type) {
                    case ServerMessageCode.HandshakeToken: {
                            // An unexpected state is only logged; the message is still processed.
                            if (State != TatamiClientState.WaitingHandshakeTokenViaTcp) {
                                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.ProcessMessage] unexpected message {type} while in state {State}");
                            }

                            sHandshakeToken = reader.ReadString();
                            handshakeToken = Encoding.UTF8.GetBytes(sHandshakeToken);

                            // The state switch comes before InitUdpClient, so the client is
                            // already in SendingHandshakeTokenViaUdp when UDP status messages
                            // arrive.
                            SwitchState(TatamiClientState.SendingHandshakeTokenViaUdp);
                            InitUdpClient();
                            break;
                        }
                    case ServerMessageCode.HandshakeResult: {
                            if (State != TatamiClientState.SendingHandshakeTokenViaUdp) {
                                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.ProcessMessage] unexpected message {type} while in state {State}");
                            }

                            // The server has received a UDP token, so resending stops before the
                            // client moves to Unauthenticated and raises Connected.
                            StopHandshakeTimer();

                            IsUdpSupported = reader.ReadBoolean();
                            TatamiClient.LogWarning($"[{nameof(TatamiClient)}.ProcessMessage] HandshakeResult IsUdpSupported {IsUdpSupported}");
                            SwitchState(TatamiClientState.Unauthenticated);

                            Connected?.Invoke(this);
                            break;
                        }
                    case ServerMessageCode.AuthResult: {
                            if (State != TatamiClientState.Unauthenticated && State != TatamiClientState.Authenticating) {
                                TatamiClient.LogWarning($"[{nameof(TatamiClient)}.ProcessMessage] unexpected message {type} while in state {State}");
                            }

                            var authenticated = reader.ReadBoolean();
                            // The state becomes Authenticated even when the flag is false;
                            // listeners get the real result through AuthenticationResult.
                            SwitchState(TatamiClientState.Authenticated);

                            AuthenticationResult?.Invoke(this, authenticated);
                            break;
                        }

                    case ServerMessageCode.TCPFallback:
                        falledBackToTCP = true;
                        break;
                }

                MessageReceived?.Invoke(this, type, reader);
            }

            MessageBatchFinished?.Invoke(this, true);
        }

        /// <summary>
        /// Same batch layout as the reliable path, but every message goes straight to
        /// MessageReceived with no internal handling.
        /// </summary>
        private void ProcessUnreliableMessage(BinaryReader binaryReader) {
            var count = binaryReader.ReadByte();
            MessageBatchStarted?.Invoke(this, count, false);

            for (var i = 0; i < count; i++) {
                var type = binaryReader.ReadUInt16();
                MessageReceived?.Invoke(this, type, binaryReader);
            }

            MessageBatchFinished?.Invoke(this, false);
        }

        public static void EnableBadConnection() {
            BadConnectionEnabled = true;
        }

        public static void DisableBadConnection() {
            BadConnectionEnabled = false;
        }

        /// <summary>
        /// Average example: samples 100, 200 and 300 give a total of 600 over 3 samples, so
        /// AverageLatency is 200. High latency: with a threshold of 200 and a counter threshold of
        /// 10, the tenth sample above 200 sets isHighLatency and posts HighLatencyStarted once.
        /// Later high samples post nothing more, and the next sample of 200 or less posts
        /// HighLatencyFinished and resets the counter.
        /// </summary>
        private void ProcessLatency(float latency) {
            if (AverageLatencyProcessEnabled) {
                averageLatencyCount++;
                averageLatencyTotal += latency;
                AverageLatency = averageLatencyTotal / averageLatencyCount;
            }

            if (BadConnectionEnabled) {
                // Samples at or below the threshold do not reset the counter while no high-latency
                // period is active, so high samples add up across gaps.
                if (latency > badConnectionPingThreshold) {
                    highLatencyCounter++;
                    if (highLatencyCounter >= highLatencyCounterThreshold && !isHighLatency) {
                        isHighLatency = true;
                        HighLatencyCount++;
                        // The event is posted to the synchronization context, so listeners run
                        // there later rather than inside this update.
                        OutpostApp.SynchronizationContext.Post(_ => { HighLatencyStarted?.Invoke(this); }, null);
                    }
                } else if (isHighLatency) {
                    isHighLatency = false;
                    highLatencyCounter = 0;
                    OutpostApp.SynchronizationContext.Post(_ => { HighLatencyFinished?.Invoke(this); }, null);
                }
            }
        }

        /// <summary>
        /// Disconnect is sent only while the connection is not already ending. Shutdown is called
        /// whenever udpClient exists, so repeated calls from Close and Dispose reach it again.
        /// </summary>
        private void DisposeUdpClient() {
            if (udpClient != null &&
                udpClient.ConnectionStatus != NetConnectionStatus.Disconnecting &&
                udpClient.ConnectionStatus != NetConnectionStatus.Disconnected) {
                udpClient?.Disconnect("Requested by user");
            }
            udpClient?.Shutdown("Requested by user");
        }

        /// <summary>
        /// Close plus a direct unhook of the socket handlers, so no callback reaches this instance
        /// even if OnTcpClientClosed never runs. Close logs a warning when the client is Idle.
        /// </summary>
        public void Dispose() {
            Closed = true;
            Close();
            DisposeUdpClient();
            try {
                if (tcpClient != null) {
                    tcpClient.OnOpen -= OnTcpClientOpen;
                    tcpClient.OnError -= OnTcpClientError;
                    tcpClient.OnErrorDesc -= OnTcpClientErrorDesc;
                    tcpClient.OnMessage -= OnTcpClientMessage;
                    tcpClient.OnBinary -= OnTcpClientBinary;
                    tcpClient.OnClosed -= OnTcpClientClosed;
                }
            } catch (Exception ex) {
                TatamiClient.Log($"[{nameof(TatamiClient)}.{nameof(OnTcpClientClosed)}] exception {ex.Message}");
            }
        }

        /// <summary>
        /// With the Conditional attribute, calls to these methods, including their message
        /// arguments, are dropped unless TATAMI_CLIENT_LOGS is defined.
        /// </summary>
        [Conditional("TATAMI_CLIENT_LOGS")]
        public static void Log(object message) {
            Debug.Log(message);
        }

        [Conditional("TATAMI_CLIENT_LOGS")]
        public static void LogWarning(object message) {
            Debug.LogWarning(message);
        }

        [Conditional("TATAMI_CLIENT_LOGS")]
        public static void LogError(object message)
        {
            Debug.LogError(message);
        }
    }
}
