namespace Pellabex.Outpost.Model.Persistence
{
	/// <summary>
	/// What a scene is loaded with: OutpostApp.SwitchScene keeps it in OutpostModel.LoadSceneData, and the loaded
	/// scene reads it back (MainSceneData for Main, GameSceneData for Game).
	/// </summary>
	public interface ISceneData
	{
	}
}
