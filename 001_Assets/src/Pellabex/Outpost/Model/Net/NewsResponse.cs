/*
 * Plain container that holds the array of news items received from the server.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class NewsResponse
    {
        public NewsData[] News;
    }
}
