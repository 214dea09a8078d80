/*
 * Empty serializable base type that UserAuthResponse derives from.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class WebServiceResponseData
	{
	}
}
