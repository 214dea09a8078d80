/*
 * Serializable reply to an upgrade, carrying the soft-currency cost, the updated mercenary data
 * and the user update data.
 */
using Pellabex.Senso.Model.Net;
using System;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class MercenaryUpgradeResponse : WebServiceResponseData
	{
		public uint SoftCurrencyCost;
		public MercenaryData Mercenary;
		public UserUpdateData UserUpdateData;
	}
}
