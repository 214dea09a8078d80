// Stand-in for BestHTTP.WebSocket (Best HTTP/2 Unity plug-in, not served on NuGet): WebSocket over
// System.Net.WebSockets.ClientWebSocket. Every event (OnOpen, OnMessage, OnBinary, OnClosed, OnError, OnErrorDesc) is
// raised on the engine's main loop (UnityEngine.Host), as the plug-in raises them from Unity's Update.
// With StartPingThread the socket pings every PingFrequency ms and is dropped when no pong comes back within
// CloseAfterNoMesssage; Latency is the round trip of the last ping, read from the bytes on the wire (ws:// only).
// InternalRequest.Response holds the server's answer to the upgrade request (status code, reason phrase, headers).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);

    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);

    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);

    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);

    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);

    public enum WebSocketStates : byte
    {
        Connecting,
        Open,
        Closing,
        Closed,
        Unknown
    }

    public sealed class WebSocket
    {
        private const ushort NormalClosure = 1000;
        private static readonly TimeSpan CloseHandshakeTimeout = TimeSpan.FromSeconds(5);

        private readonly Channel<Outgoing> sendQueue = Channel.CreateUnbounded<Outgoing>(new UnboundedChannelOptions { SingleReader = true });
        private readonly CancellationTokenSource lifetime = new CancellationTokenSource();
        private ClientWebSocket socket;
        private WireWatch wireWatch;
        private volatile WebSocketStates state = WebSocketStates.Unknown;
        private bool closeReported;

        public WebSocket(Uri uri)
        {
            Uri = uri;
            InternalRequest = new HTTPRequest(uri, null);
        }

        public event OnWebSocketOpenDelegate OnOpen;
        public event OnWebSocketMessageDelegate OnMessage;
        public event OnWebSocketBinaryDelegate OnBinary;
        public event OnWebSocketClosedDelegate OnClosed;
        public event OnWebSocketErrorDelegate OnError;
        public event OnWebSocketErrorDescriptionDelegate OnErrorDesc;

        public Uri Uri { get; }
        public HTTPRequest InternalRequest { get; }
        public WebSocketStates State => state;
        public bool IsOpen => state == WebSocketStates.Open;
        public bool StartPingThread { get; set; }
        public int PingFrequency { get; set; } = 1000;
        public TimeSpan CloseAfterNoMesssage { get; set; } = TimeSpan.FromSeconds(2);

        // Round trip of the last ping, in milliseconds.
        public int Latency { get; private set; }

        // Public methods ////

        public void Open()
        {
            if (state != WebSocketStates.Unknown)
            {
                Debug.LogWarning("[WebSocket.Open] already opened (" + state + ")");
                return;
            }

            state = WebSocketStates.Connecting;
            InternalRequest.State = HTTPRequestStates.Processing;
            Task.Run(RunAsync);
        }

        public void Send(string message)
        {
            // A null message is silently dropped here, and so is a null buffer in the byte[]
            // overload below, unlike the plug-in, which throws ArgumentNullException for a null
            // message or buffer sent on an open socket.
            if (message != null && IsOpen)
            {
                sendQueue.Writer.TryWrite(new Outgoing(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text));
            }
        }

        public void Send(byte[] buffer)
        {
            if (buffer != null && IsOpen)
            {
                sendQueue.Writer.TryWrite(new Outgoing(buffer, WebSocketMessageType.Binary));
            }
        }

        public void Close()
        {
            Close(NormalClosure, "Bye!");
        }

        public void Close(ushort code, string message)
        {
            if (state == WebSocketStates.Connecting)
            {
                state = WebSocketStates.Closing;
                lifetime.Cancel();
                return;
            }

            if (state != WebSocketStates.Open)
            {
                return;
            }

            state = WebSocketStates.Closing;
            sendQueue.Writer.TryWrite(new Outgoing(code, message));
            sendQueue.Writer.TryComplete();

            // a server that never answers the close frame is dropped
            Task.Delay(CloseHandshakeTimeout).ContinueWith(_ =>
            {
                if (state != WebSocketStates.Closed)
                {
                    socket?.Abort();
                }
            });
        }

        // Connection ////

        private async Task RunAsync()
        {
            socket = new ClientWebSocket();
            socket.Options.CollectHttpResponseDetails = true;
            if (StartPingThread)
            {
                socket.Options.KeepAliveInterval = TimeSpan.FromMilliseconds(Math.Max(1, PingFrequency));
                socket.Options.KeepAliveTimeout = CloseAfterNoMesssage > TimeSpan.Zero ? CloseAfterNoMesssage : Timeout.InfiniteTimeSpan;
            }
            else
            {
                socket.Options.KeepAliveInterval = TimeSpan.Zero;
            }

            wireWatch = Uri.Scheme == "ws" ? new WireWatch(this) : null;
            // kept for the socket's life: the upgraded connection belongs to it
            var invoker = new HttpMessageInvoker(new SocketsHttpHandler { ConnectCallback = ConnectAsync });

            try
            {
                await socket.ConnectAsync(Uri, invoker, lifetime.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                SetUpgradeResponse();
                bool closing = state == WebSocketStates.Closing;
                state = WebSocketStates.Closed;
                socket.Dispose();
                invoker.Dispose();
                if (closing)
                {
                    ReportClosed(NormalClosure, "closed while connecting");
                }
                else
                {
                    ReportError(e, InternalRequest.Response != null
                        ? $"upgrade refused: {InternalRequest.Response.StatusCode} {InternalRequest.Response.Message}"
                        : e.Message);
                }

                return;
            }

            SetUpgradeResponse();
            if (state == WebSocketStates.Closing)
            {
                // closed while the upgrade was under way
                state = WebSocketStates.Closed;
                socket.Abort();
                socket.Dispose();
                invoker.Dispose();
                ReportClosed(NormalClosure, "closed while connecting");
                return;
            }

            state = WebSocketStates.Open;
            Host.Post(() => OnOpen?.Invoke(this));

            Task sending = SendLoopAsync();
            await ReceiveLoopAsync().ConfigureAwait(false);
            sendQueue.Writer.TryComplete();
            try
            {
                await sending.ConfigureAwait(false);
            }
            catch (Exception)
            {
                // the receive loop has reported what happened to the connection
            }

            socket.Dispose();
            invoker.Dispose();
        }

        private async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken cancellationToken)
        {
            var tcp = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeoutSource.CancelAfter(HTTPManager.ConnectTimeout);
                try
                {
                    await tcp.ConnectAsync(context.DnsEndPoint, timeoutSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    tcp.Dispose();
                    throw new TimeoutException($"connection to {context.DnsEndPoint.Host}:{context.DnsEndPoint.Port} timed out");
                }
                catch
                {
                    tcp.Dispose();
                    throw;
                }
            }

            var stream = new NetworkStream(tcp, ownsSocket: true);
            return wireWatch != null ? new WatchedStream(stream, wireWatch) : (Stream)stream;
        }

        private void SetUpgradeResponse()
        {
            int statusCode = (int)socket.HttpStatusCode;
            if (statusCode == 0)
            {
                return;
            }

            var headers = new Dictionary<string, List<string>>();
            if (socket.HttpResponseHeaders != null)
            {
                foreach (KeyValuePair<string, IEnumerable<string>> header in socket.HttpResponseHeaders)
                {
                    headers[header.Key.ToLowerInvariant()] = header.Value.ToList();
                }
            }

            InternalRequest.Response = new HTTPResponse(statusCode, wireWatch?.ReasonPhrase ?? string.Empty, headers);
            InternalRequest.State = HTTPRequestStates.Finished;
        }

        private async Task SendLoopAsync()
        {
            while (await sendQueue.Reader.WaitToReadAsync().ConfigureAwait(false))
            {
                while (sendQueue.Reader.TryRead(out Outgoing outgoing))
                {
                    if (outgoing.IsClose)
                    {
                        await socket.CloseOutputAsync((WebSocketCloseStatus)outgoing.CloseCode, outgoing.CloseMessage, CancellationToken.None).ConfigureAwait(false);
                        return;
                    }

                    await socket.SendAsync(new ArraySegment<byte>(outgoing.Data), outgoing.Type, true, CancellationToken.None).ConfigureAwait(false);
                }
            }
        }

        private async Task ReceiveLoopAsync()
        {
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        ushort code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.Empty);
                        string description = result.CloseStatusDescription ?? string.Empty;
                        if (state == WebSocketStates.Open)
                        {
                            // the server closes: answer its close frame
                            state = WebSocketStates.Closing;
                            sendQueue.Writer.TryWrite(new Outgoing(code, description));
                            sendQueue.Writer.TryComplete();
                        }

                        state = WebSocketStates.Closed;
                        ReportClosed(code, description);
                        return;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }

                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(data);
                        Host.Post(() => OnMessage?.Invoke(this, text));
                    }
                    else
                    {
                        Host.Post(() => OnBinary?.Invoke(this, data));
                    }
                }
            }
            catch (Exception e)
            {
                bool closing = state == WebSocketStates.Closing;
                state = WebSocketStates.Closed;
                if (closing)
                {
                    ReportClosed(NormalClosure, "closed without the server's close frame");
                }
                else
                {
                    ReportError(e, e.Message);
                }
            }
        }

        private void ReportClosed(ushort code, string message)
        {
            Host.Post(() =>
            {
                if (closeReported)
                {
                    return;
                }

                closeReported = true;
                OnClosed?.Invoke(this, code, message);
            });
        }

        private void ReportError(Exception exception, string description)
        {
            Host.Post(() =>
            {
                if (closeReported)
                {
                    return;
                }

                closeReported = true;
                if (InternalRequest.State == HTTPRequestStates.Processing)
                {
                    InternalRequest.State = HTTPRequestStates.Error;
                }

                OnError?.Invoke(this, exception);
                OnErrorDesc?.Invoke(this, description);
            });
        }

        internal void SetLatency(int milliseconds)
        {
            Latency = milliseconds;
        }

        // Private types ////

        private readonly struct Outgoing
        {
            public Outgoing(byte[] data, WebSocketMessageType type)
            {
                Data = data;
                Type = type;
                IsClose = false;
                CloseCode = 0;
                CloseMessage = null;
            }

            public Outgoing(ushort closeCode, string closeMessage)
            {
                Data = null;
                Type = WebSocketMessageType.Close;
                IsClose = true;
                CloseCode = closeCode;
                CloseMessage = closeMessage;
            }

            public byte[] Data { get; }
            public WebSocketMessageType Type { get; }
            public bool IsClose { get; }
            public ushort CloseCode { get; }
            public string CloseMessage { get; }
        }

        // Reads the plain ws:// traffic as it passes: the status line of the upgrade answer, then the frame headers, to
        // time each ping the client writes against the pong the server sends back.
        private sealed class WireWatch
        {
            private readonly WebSocket owner;
            private readonly StringBuilder statusLine = new StringBuilder();
            private readonly byte[] header = new byte[14];
            private int headerEndMatch;
            private bool upgradeRead;
            private bool statusLineRead;
            private int headerLength;
            private long payloadLeft;
            private long pingTimestamp = -1;

            public WireWatch(WebSocket owner)
            {
                this.owner = owner;
            }

            public string ReasonPhrase { get; private set; }

            public void Written(ReadOnlySpan<byte> data)
            {
                // a frame goes out in one write; 0x89 is FIN + ping
                if (upgradeRead && data.Length > 0 && data[0] == 0x89)
                {
                    Interlocked.Exchange(ref pingTimestamp, Stopwatch.GetTimestamp());
                }
            }

            public void Read(ReadOnlySpan<byte> data)
            {
                int i = 0;
                while (i < data.Length && !upgradeRead)
                {
                    byte b = data[i++];
                    if (!statusLineRead)
                    {
                        if (b == '\n')
                        {
                            statusLineRead = true;
                            string[] parts = statusLine.ToString().Trim().Split(new[] { ' ' }, 3);
                            ReasonPhrase = parts.Length == 3 ? parts[2] : string.Empty;
                        }
                        else
                        {
                            statusLine.Append((char)b);
                        }
                    }

                    // the answer's headers end with \r\n\r\n
                    headerEndMatch = b == (headerEndMatch % 2 == 0 ? '\r' : '\n') ? headerEndMatch + 1 : (b == '\r' ? 1 : 0);
                    upgradeRead = headerEndMatch == 4;
                }

                while (i < data.Length)
                {
                    if (payloadLeft > 0)
                    {
                        int skip = (int)Math.Min(payloadLeft, data.Length - i);
                        payloadLeft -= skip;
                        i += skip;
                        continue;
                    }

                    header[headerLength++] = data[i++];
                    if (headerLength < 2 || headerLength < FrameHeaderSize())
                    {
                        continue;
                    }

                    int opcode = header[0] & 0x0F;
                    payloadLeft = PayloadLength();
                    headerLength = 0;
                    if (opcode == 0xA)
                    {
                        long sent = Interlocked.Exchange(ref pingTimestamp, -1);
                        if (sent >= 0)
                        {
                            owner.SetLatency((int)Math.Round(Stopwatch.GetElapsedTime(sent).TotalMilliseconds));
                        }
                    }
                }
            }

            private int FrameHeaderSize()
            {
                int lengthCode = header[1] & 0x7F;
                int size = 2 + (lengthCode == 126 ? 2 : lengthCode == 127 ? 8 : 0);
                return (header[1] & 0x80) != 0 ? size + 4 : size;
            }

            private long PayloadLength()
            {
                int lengthCode = header[1] & 0x7F;
                if (lengthCode < 126)
                {
                    return lengthCode;
                }

                long length = 0;
                int bytes = lengthCode == 126 ? 2 : 8;
                for (int k = 0; k < bytes; k++)
                {
                    length = (length << 8) | header[2 + k];
                }

                return length;
            }
        }

        private sealed class WatchedStream : Stream
        {
            private readonly Stream inner;
            private readonly WireWatch watch;

            public WatchedStream(Stream inner, WireWatch watch)
            {
                this.inner = inner;
                this.watch = watch;
            }

            public override bool CanRead => inner.CanRead;
            public override bool CanSeek => false;
            public override bool CanWrite => inner.CanWrite;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = inner.Read(buffer, offset, count);
                watch.Read(new ReadOnlySpan<byte>(buffer, offset, read));
                return read;
            }

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                int read = await inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
                watch.Read(buffer.Span.Slice(0, read));
                return read;
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return ReadAsync(new Memory<byte>(buffer, offset, count), cancellationToken).AsTask();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                watch.Written(new ReadOnlySpan<byte>(buffer, offset, count));
                inner.Write(buffer, offset, count);
            }

            public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
            {
                watch.Written(buffer.Span);
                return inner.WriteAsync(buffer, cancellationToken);
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return WriteAsync(new ReadOnlyMemory<byte>(buffer, offset, count), cancellationToken).AsTask();
            }

            public override void Flush() => inner.Flush();
            public override Task FlushAsync(CancellationToken cancellationToken) => inner.FlushAsync(cancellationToken);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    inner.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
