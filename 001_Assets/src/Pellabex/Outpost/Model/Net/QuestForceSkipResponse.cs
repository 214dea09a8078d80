/*
 * Reply to a forced quest skip, carrying the replacement quest and the user update data.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	public class QuestForceSkipResponse : WebServiceResponseData
	{
		public QuestData Quest;
		public UserUpdateData UserUpdateData;
	}
}
