using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	/// <summary>
	/// The answer of the "shop/hard" route. The shop's views fill nothing from it yet, so no field is read.
	/// </summary>
	[Serializable]
	public class ShopHardResponse : WebServiceResponseData
	{
	}
}
