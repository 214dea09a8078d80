/*
 * Request body holding the user's new name, stored exactly as passed.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class UserUpdateNameRequest : WebServiceRequestData
	{
		public string Name;

		public UserUpdateNameRequest(string name)
		{
			Name = name;
		}
	}
}
