// Stand-in for BestHTTP.HTTPResponse (Best HTTP/2 Unity plug-in, not served on NuGet): the status, headers and body that
// System.Net.Http received for an HTTPRequest.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string dataAsText;

        internal HTTPResponse(HttpResponseMessage message, byte[] data)
        {
            StatusCode = (int)message.StatusCode;
            Message = message.ReasonPhrase ?? string.Empty;
            Data = data ?? new byte[0];
            Headers = new Dictionary<string, List<string>>();
            foreach (KeyValuePair<string, IEnumerable<string>> header in message.Headers.Concat(message.Content.Headers))
            {
                string key = header.Key.ToLowerInvariant();
                if (!Headers.TryGetValue(key, out List<string> values))
                {
                    Headers[key] = values = new List<string>();
                }

                values.AddRange(header.Value);
            }
        }

        // For a response read outside HttpClient (the WebSocket upgrade answer).
        internal HTTPResponse(int statusCode, string message, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message ?? string.Empty;
            Data = new byte[0];
            Headers = headers ?? new Dictionary<string, List<string>>();
        }

        public int StatusCode { get; }
        public string Message { get; }
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;
        public byte[] Data { get; }
        public string DataAsText => dataAsText ?? (dataAsText = Encoding.UTF8.GetString(Data));

        // Header names are lower case.
        public Dictionary<string, List<string>> Headers { get; }
    }
}
