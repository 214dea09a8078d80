using UnityEngine;

namespace Pellabex.Outpost.Model.Admin
{
	/// <summary>
	/// The build's own settings, a data asset kept at Resources/Data/Admin/AdminModel: the client version (sent to
	/// the backend, used in the config and model routes and checked against the asset bundles' client-version
	/// window) and the backend environments, of which CurrentEnvironmentIndex is the one ConfigManager talks to.
	/// </summary>
	public class AdminModel : ScriptableObject
	{
		[SerializeField] private int version;
		[SerializeField] private OutpostEnvironment[] environments;
		/// <summary>
		/// Must be a valid index into Environments to select one.
		/// </summary>
		[SerializeField] private int currentEnvironmentIndex;

		public int Version => version;
		public OutpostEnvironment[] Environments => environments;
		public int CurrentEnvironmentIndex => currentEnvironmentIndex;
	}
}
