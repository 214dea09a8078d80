namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Why a WebServiceManager request failed: the server answered one of the custom error status codes (Command,
    /// the body tells the command, e.g. "maintenance"), another non-success status (StatusCode), the request broke
    /// (Unknown), was aborted, or timed out while connecting or waiting for the answer.
    /// </summary>
    public enum RequestError
    {
        Unknown,
        /// <summary>
        /// Checked before the success test, so a custom code in the 2xx range still reports
        /// Command.
        /// </summary>
        Command,
        StatusCode,
        Aborted,
        ConnectionTimedOut,
        RequestTimedOut
    }
}
