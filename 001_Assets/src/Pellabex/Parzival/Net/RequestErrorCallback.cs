using BestHTTP;

namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Called when a WebServiceManager request fails; statusCode is -1 when no answer arrived.
    /// </summary>
    public delegate void RequestErrorCallback(HTTPRequest request, RequestError error, int statusCode, string message, object extraData);
}
