using BestHTTP;

namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Called when a WebServiceManager request succeeds: data is the answer parsed into the type mapped to the route
    /// (or the raw bytes when the route has no type), stringData is the answer's text.
    /// </summary>
    public delegate void RequestCompleteCallback(HTTPRequest request, object data, string stringData, object extraData);
}
