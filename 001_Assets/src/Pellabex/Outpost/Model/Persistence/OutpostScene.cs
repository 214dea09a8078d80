namespace Pellabex.Outpost.Model.Persistence
{
	/// <summary>
	/// The app's scenes, valued by their build index: OutpostApp casts the active scene's build index to this enum.
	/// The main menu lives in the Main scene, so Menu is Main; None is no scene at all.
	/// </summary>
	public enum OutpostScene
	{
		None = -1,
		/// <summary>
		/// Values must match the scenes' build indexes; Menu aliases Main, so a switch can list
		/// only one of them.
		/// </summary>
		Main = 0,
		Menu = Main,
		Game = 1
	}
}
