// Stand-in for BestHTTP (Best HTTP/2 Unity plug-in, not served on NuGet): HTTPRequest over System.Net.Http.HttpClient.
// The request runs on the thread pool; its State is set and its callback run on the engine's main loop (UnityEngine.Host),
// as the plug-in delivers callbacks from Unity's Update. A finished request may be sent again (Send resets it).
// Fields added with AddField go out as application/x-www-form-urlencoded; RawData, when set, is the body instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Each send builds a fresh HttpRequestMessage and runs it through the one shared HttpClient.
    /// ConnectAsync turns a connect that outlasts the request's ConnectTimeout into a
    /// ConnectTimeoutException, which RunAsync reports as ConnectionTimedOut rather than TimedOut.
    /// The send's generation number lets Complete drop the report of any earlier run.
    /// </summary>
    public enum HTTPMethods : byte
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Merge,
        Options
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

        private static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutOption = new HttpRequestOptionsKey<TimeSpan>("BestHTTP.ConnectTimeout");
        private static HttpClient client;

        // One client for the process (pooled connections); each request carries its own connect timeout, which the
        // connect callback honours, so a timed-out connect is told apart from a timed-out request.
        internal static HttpClient Client
        {
            get
            {
                if (client != null)
                {
                    return client;
                }

                var handler = new SocketsHttpHandler
                {
                    AllowAutoRedirect = true,
                    UseCookies = true, // BestHTTP keeps the server's cookies (its CookieJar) by default
                    CookieContainer = new System.Net.CookieContainer(),
                    ConnectCallback = ConnectAsync
                };
                Interlocked.CompareExchange(ref client, new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan }, null);
                return client;
            }
        }

        internal static void SetConnectTimeout(HttpRequestMessage message, TimeSpan timeout)
        {
            message.Options.Set(ConnectTimeoutOption, timeout);
        }

        private static async ValueTask<System.IO.Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken cancellationToken)
        {
            if (!context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutOption, out TimeSpan timeout) || timeout <= TimeSpan.Zero)
            {
                timeout = ConnectTimeout;
            }

            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeoutSource.CancelAfter(timeout);
                try
                {
                    await socket.ConnectAsync(context.DnsEndPoint, timeoutSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    socket.Dispose();
                    throw new ConnectTimeoutException(context.DnsEndPoint.Host, context.DnsEndPoint.Port, timeout);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            }

            return new NetworkStream(socket, ownsSocket: true);
        }
    }

    internal sealed class ConnectTimeoutException : TimeoutException
    {
        public ConnectTimeoutException(string host, int port, TimeSpan timeout)
            : base($"connection to {host}:{port} timed out after {timeout.TotalSeconds:0.##}s")
        {
        }
    }

    public sealed class HTTPRequest
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource abortSource;
        private int sendGeneration;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, true, false, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            IsKeepAlive = isKeepAlive;
            DisableCache = disableCache;
            Callback = callback;
            ConnectTimeout = HTTPManager.ConnectTimeout;
            Timeout = HTTPManager.RequestTimeout;
        }

        public Uri Uri { get; set; }
        public HTTPMethods MethodType { get; set; }
        public bool IsKeepAlive { get; set; }

        // There is no response cache in this stand-in: every request reaches the server.
        public bool DisableCache { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }
        public byte[] RawData { get; set; }

        // Requests are not queued behind each other here, so the priority only keeps the caller's value.
        public int Priority { get; set; }

        public object Tag { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public TimeSpan Timeout { get; set; }
        public HTTPRequestStates State { get; internal set; }
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; internal set; }

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddHeader(string name, string value)
        {
            if (!headers.TryGetValue(name, out List<string> values))
            {
                headers[name] = values = new List<string>();
            }

            values.Add(value);
        }

        public HTTPRequest Send()
        {
            int generation = Interlocked.Increment(ref sendGeneration);
            abortSource?.Dispose();
            abortSource = new CancellationTokenSource();
            Exception = null;
            Response = null;
            // In this stub, Send goes straight to Processing, so State is never Queued, unlike the
            // plug-in, whose HTTPManager queues a request before processing it.
            State = HTTPRequestStates.Processing;

            HttpRequestMessage message = BuildMessage();
            CancellationToken abortToken = abortSource.Token;
            TimeSpan timeout = Timeout;
            Task.Run(() => RunAsync(message, timeout, abortToken, generation));
            return this;
        }

        public void Abort()
        {
            if (State != HTTPRequestStates.Processing && State != HTTPRequestStates.Queued)
            {
                return;
            }

            try
            {
                abortSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        // Private methods ////

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
            HTTPManager.SetConnectTimeout(message, ConnectTimeout);

            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            else if (fields.Count > 0)
            {
                message.Content = new FormUrlEncodedContent(fields);
            }

            foreach (KeyValuePair<string, List<string>> header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    if (message.Content == null)
                    {
                        message.Content = new ByteArrayContent(new byte[0]);
                    }

                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (!IsKeepAlive)
            {
                message.Headers.ConnectionClose = true;
            }

            return message;
        }

        private async Task RunAsync(HttpRequestMessage message, TimeSpan timeout, CancellationToken abortToken, int generation)
        {
            HTTPRequestStates state;
            HTTPResponse response = null;
            Exception exception = null;

            using (var timeoutSource = new CancellationTokenSource())
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(abortToken, timeoutSource.Token))
            {
                if (timeout > TimeSpan.Zero)
                {
                    timeoutSource.CancelAfter(timeout);
                }

                try
                {
                    using (HttpResponseMessage httpResponse = await HTTPManager.Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false))
                    {
                        byte[] data = await httpResponse.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                        response = new HTTPResponse(httpResponse, data);
                    }

                    state = HTTPRequestStates.Finished;
                }
                catch (Exception e) when (abortToken.IsCancellationRequested)
                {
                    exception = e;
                    state = HTTPRequestStates.Aborted;
                }
                catch (Exception e) when (FindConnectTimeout(e) != null)
                {
                    exception = FindConnectTimeout(e);
                    state = HTTPRequestStates.ConnectionTimedOut;
                }
                catch (OperationCanceledException e) when (timeoutSource.IsCancellationRequested)
                {
                    exception = new TimeoutException($"request to {message.RequestUri} timed out after {timeout.TotalSeconds:0.##}s", e);
                    state = HTTPRequestStates.TimedOut;
                }
                catch (Exception e)
                {
                    exception = e;
                    state = HTTPRequestStates.Error;
                }
                finally
                {
                    message.Dispose();
                }
            }

            Host.Post(() => Complete(generation, state, response, exception));
        }

        private void Complete(int generation, HTTPRequestStates state, HTTPResponse response, Exception exception)
        {
            if (generation != sendGeneration)
            {
                // sent again meanwhile: only the latest send reports
                return;
            }

            State = state;
            Response = response;
            Exception = exception;

            try
            {
                Callback?.Invoke(this, response);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static ConnectTimeoutException FindConnectTimeout(Exception e)
        {
            for (Exception current = e; current != null; current = current.InnerException)
            {
                if (current is ConnectTimeoutException connectTimeout)
                {
                    return connectTimeout;
                }
            }

            return null;
        }

        private static HttpMethod ToHttpMethod(HTTPMethods method)
        {
            switch (method)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                case HTTPMethods.Merge: return new HttpMethod("MERGE");
                case HTTPMethods.Options: return HttpMethod.Options;
                default: return HttpMethod.Get;
            }
        }

        public override string ToString() => $"{MethodType} {Uri} ({State})";
    }
}
