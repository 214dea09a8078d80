/*
 * Serializable web service response whose only payload field is the Exists flag.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserCheckPlatformResponse : WebServiceResponseData
	{
		public bool Exists;
	}
}
