namespace Pellabex.Outpost.Model.Persistence
{
	/// <summary>
	/// Loads the Main scene, telling how the game scene was left, so the menu can show a message or start a replay.
	/// </summary>
	public class MainSceneData : ISceneData
	{
		public GameControllerExitMode GameControllerExitMode { get; }

		/// <summary>
		/// Default is a normal exit; Replay asks the menu to start another game.
		/// </summary>
		public MainSceneData(GameControllerExitMode gameControllerExitMode)
		{
			GameControllerExitMode = gameControllerExitMode;
		}
	}
}
