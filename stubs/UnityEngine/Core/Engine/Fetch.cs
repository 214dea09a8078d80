// Stand-in for Unity's transport (Unity engine, not rebuilt): real HTTP over HttpClient and file reads, off the main thread, answered on the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Engine
{
    internal sealed class FetchResult
    {
        public byte[] data = Array.Empty<byte>();
        public long status;
        public string error;
    }

    internal static class Fetch
    {
        /// <summary>
        /// Redirects follow HttpClient's own rules: at most 50 hops, and no step down from https to
        /// http. UnityWebRequest's redirectLimit, which defaults to 32, is not applied here.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>Starts the transfer on the thread pool; done runs on the frame loop with the result.</summary>
        public static void Start(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds,
            CancellationToken cancel, Action<float> progress, Action<FetchResult> done)
        {
            Task.Run(async () =>
            {
                FetchResult result;
                try { result = await Run(method, url, body, headers, timeoutSeconds, cancel, progress); }
                catch (Exception e) { result = new FetchResult { error = Describe(e) }; }
                Loop.Post(() => done(result));
            });
        }

        private static async Task<FetchResult> Run(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds,
            CancellationToken cancel, Action<float> progress)
        {
            var result = new FetchResult();
            if (!url.Contains("://") && Path.IsPathRooted(url)) url = new Uri(url).AbsoluteUri;
            var uri = new Uri(url);
            if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath)) { result.error = "Cannot connect to destination host"; return result; }
                result.data = await File.ReadAllBytesAsync(uri.LocalPath, cancel);
                result.status = 0;
                return result;
            }
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel);
            if (timeoutSeconds > 0) timeout.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            using var request = new HttpRequestMessage(new HttpMethod(method), uri);
            if (body != null) request.Content = new ByteArrayContent(body);
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        request.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            try
            {
                using HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
                result.status = (long)response.StatusCode;
                long? length = response.Content.Headers.ContentLength;
                using Stream stream = await response.Content.ReadAsStreamAsync(timeout.Token);
                var buffer = new MemoryStream();
                var chunk = new byte[81920];
                int n;
                while ((n = await stream.ReadAsync(chunk, timeout.Token)) > 0)
                {
                    buffer.Write(chunk, 0, n);
                    if (length > 0) progress?.Invoke((float)buffer.Length / length.Value);
                }
                result.data = buffer.ToArray();
                if (result.status >= 400) result.error = "HTTP/1.1 " + result.status + " " + response.ReasonPhrase;
            }
            catch (OperationCanceledException) when (!cancel.IsCancellationRequested)
            {
                result.error = "Request timeout";
            }
            catch (OperationCanceledException)
            {
                result.error = "Request aborted";
            }
            return result;
        }

        /// <summary>
        /// A failed DNS lookup also surfaces as an HttpRequestException, so it reports "Cannot
        /// connect to destination host". UnityWebRequest reports that case as "Cannot resolve
        /// destination host".
        /// </summary>
        private static string Describe(Exception e) => e switch
        {
            HttpRequestException => "Cannot connect to destination host",
            UriFormatException => "<url> malformed",
            _ => e.Message,
        };
    }
}
