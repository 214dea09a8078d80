namespace Pellabex.Outpost.Model.Persistence
{
	/// <summary>
	/// What the app keeps across scene loads.
	/// </summary>
	public static class OutpostModel
	{
		/// <summary>
		/// The data the last OutpostApp.SwitchScene was given, read by the scene it loads.
		/// </summary>
		public static ISceneData LoadSceneData { get; set; }
	}
}
