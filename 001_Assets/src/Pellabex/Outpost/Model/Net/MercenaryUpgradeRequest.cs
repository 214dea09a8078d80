/*
 * Serializable request body that identifies, by id, the mercenary to upgrade.
 */
using Pellabex.Senso.Model.Net;
using System;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class MercenaryUpgradeRequest : WebServiceRequestData
	{
		public uint MercenaryId;

		public MercenaryUpgradeRequest(uint mercenaryId)
		{
			MercenaryId = mercenaryId;
		}
	}
}
