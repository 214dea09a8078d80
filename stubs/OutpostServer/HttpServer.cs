// Stand-in for the Outpost backend (game server not rebuilt): a minimal HTTP/1.1 server over TcpListener (no ASP.NET),
// bound to a loopback address. Reads request line, headers and a Content-Length or chunked body; keeps connections alive;
// hands each request to a handler and writes its response with a Content-Length. The game server reuses ReadRequest for
// the WebSocket upgrade.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OutpostServer
{
    internal sealed class HttpRequest
    {
        public string Method;
        public string Target;
        public string Path;
        public string Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = Array.Empty<byte>();

        public string Header(string name) => Headers.TryGetValue(name, out string value) ? value : null;

        public string BodyText => Encoding.UTF8.GetString(Body);

        public string Cookie(string name)
        {
            string cookies = Header("Cookie");
            if (cookies == null)
            {
                return null;
            }

            foreach (string part in cookies.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim() == name)
                {
                    return part.Substring(eq + 1).Trim();
                }
            }

            return null;
        }
    }

    internal sealed class HttpResponse
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = Array.Empty<byte>();
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public static HttpResponse Json(string json, int status = 200) =>
            new HttpResponse { Status = status, Body = Encoding.UTF8.GetBytes(json) };

        public static HttpResponse Text(string text, int status) =>
            new HttpResponse { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };

        public static HttpResponse Bytes(byte[] data, string contentType = "application/octet-stream") =>
            new HttpResponse { ContentType = contentType, Body = data };
    }

    internal sealed class HttpServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Func<HttpRequest, HttpResponse> handler;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public HttpServer(IPAddress address, int port, Func<HttpRequest, HttpResponse> handler)
        {
            this.handler = handler;
            listener = new TcpListener(address, port);
            listener.Start();
            EndPoint = (IPEndPoint)listener.LocalEndpoint;
            Task.Run(() => AcceptLoopAsync(listener, stop.Token, ServeAsync));
        }

        public IPEndPoint EndPoint { get; }

        public void Dispose()
        {
            stop.Cancel();
            listener.Stop();
        }

        // Accepts connections until stopped, serving each on its own task (the game server's WebSocket port too)
        internal static async Task AcceptLoopAsync(TcpListener listener, CancellationToken stop, Func<TcpClient, Task> serve)
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(stop).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => serve(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                client.NoDelay = true;
                Stream stream = client.GetStream();
                try
                {
                    while (!stop.IsCancellationRequested)
                    {
                        HttpRequest request = await ReadRequestAsync(stream, stop.Token).ConfigureAwait(false);
                        if (request == null)
                        {
                            return;
                        }

                        HttpResponse response;
                        try
                        {
                            response = handler(request);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine($"[HttpServer] {request.Method} {request.Target}: {e}");
                            response = HttpResponse.Text("internal error", 500);
                        }

                        bool close = string.Equals(request.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase);
                        await WriteResponseAsync(stream, response, close).ConfigureAwait(false);
                        if (close)
                        {
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // a broken or malformed connection is dropped
                }
            }
        }

        // Reads one request; null when the peer closed the connection before a request line
        public static async Task<HttpRequest> ReadRequestAsync(Stream stream, CancellationToken token)
        {
            string requestLine = await ReadLineAsync(stream, token).ConfigureAwait(false);
            while (requestLine != null && requestLine.Length == 0)
            {
                requestLine = await ReadLineAsync(stream, token).ConfigureAwait(false);
            }

            if (requestLine == null)
            {
                return null;
            }

            string[] parts = requestLine.Split(' ');
            if (parts.Length < 2)
            {
                throw new IOException("bad request line");
            }

            var request = new HttpRequest { Method = parts[0].ToUpperInvariant(), Target = parts[1] };
            int q = request.Target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q >= 0 ? request.Target.Substring(0, q) : request.Target);
            request.Query = q >= 0 ? request.Target.Substring(q + 1) : string.Empty;

            string line;
            while (!string.IsNullOrEmpty(line = await ReadLineAsync(stream, token).ConfigureAwait(false)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    string name = line.Substring(0, colon).Trim();
                    string value = line.Substring(colon + 1).Trim();
                    request.Headers[name] = request.Headers.TryGetValue(name, out string previous) ? previous + ", " + value : value;
                }
            }

            if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                var body = new MemoryStream();
                while (true)
                {
                    string sizeLine = await ReadLineAsync(stream, token).ConfigureAwait(false) ?? throw new IOException("truncated chunk");
                    int size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
                    if (size == 0)
                    {
                        while (!string.IsNullOrEmpty(await ReadLineAsync(stream, token).ConfigureAwait(false)))
                        {
                        }

                        break;
                    }

                    byte[] chunk = await ReadExactlyAsync(stream, size, token).ConfigureAwait(false);
                    body.Write(chunk, 0, chunk.Length);
                    await ReadLineAsync(stream, token).ConfigureAwait(false);
                }

                request.Body = body.ToArray();
            }
            else if (int.TryParse(request.Header("Content-Length"), out int length) && length > 0)
            {
                request.Body = await ReadExactlyAsync(stream, length, token).ConfigureAwait(false);
            }

            return request;
        }

        public static async Task WriteResponseAsync(Stream stream, HttpResponse response, bool close)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(ReasonPhrase(response.Status)).Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
            head.Append("Connection: ").Append(close ? "close" : "keep-alive").Append("\r\n");
            foreach (KeyValuePair<string, string> header in response.Headers)
            {
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }

            head.Append("\r\n");
            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            await stream.WriteAsync(headBytes, 0, headBytes.Length).ConfigureAwait(false);
            await stream.WriteAsync(response.Body, 0, response.Body.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }

        public static string ReasonPhrase(int status)
        {
            switch (status)
            {
                case 101: return "Switching Protocols";
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 402: return "Payment Required";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 409: return "Conflict";
                case 500: return "Internal Server Error";
                default: return "Status";
            }
        }

        private static async Task<string> ReadLineAsync(Stream stream, CancellationToken token)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                int read = await stream.ReadAsync(one, 0, 1, token).ConfigureAwait(false);
                if (read == 0)
                {
                    return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                }

                if (one[0] == '\n')
                {
                    if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r')
                    {
                        bytes.RemoveAt(bytes.Count - 1);
                    }

                    return Encoding.UTF8.GetString(bytes.ToArray());
                }

                bytes.Add(one[0]);
                if (bytes.Count > 64 * 1024)
                {
                    throw new IOException("line too long");
                }
            }
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, CancellationToken token)
        {
            var buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = await stream.ReadAsync(buffer, offset, count - offset, token).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new IOException("truncated body");
                }

                offset += read;
            }

            return buffer;
        }
    }
}
