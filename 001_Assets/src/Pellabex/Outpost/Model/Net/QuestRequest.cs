/*
 * Request body that identifies a single quest by its numeric id.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class QuestRequest : WebServiceRequestData
	{
		public uint QuestId;

		public QuestRequest(uint questId)
		{
			QuestId = questId;
		}
	}
}
