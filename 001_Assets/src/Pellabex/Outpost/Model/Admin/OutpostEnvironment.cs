using System;
using UnityEngine;

namespace Pellabex.Outpost.Model.Admin
{
	/// <summary>
	/// A backend environment of the AdminModel: the base URI of its web service, where ConfigManager fetches the
	/// config and the game model.
	/// </summary>
	[Serializable]
	public class OutpostEnvironment
	{
		/// <summary>
		/// Set in the asset only; there is no setter.
		/// </summary>
		[SerializeField] private string uri;

		public string Uri => uri;
	}
}
