/*
 * Reply that carries the data for a single quest.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class QuestResponse : WebServiceResponseData
	{
		public QuestData Quest;
	}
}
