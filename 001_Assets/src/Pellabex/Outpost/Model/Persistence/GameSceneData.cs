using Pellabex.Senso.Model;

namespace Pellabex.Outpost.Model.Persistence
{
	/// <summary>
	/// Loads the Game scene with the game mode to play and the part the user takes in it.
	/// </summary>
	public class GameSceneData : ISceneData
	{
		public GameMode GameMode { get; }
		public GameUserMode GameUserMode { get; }

		/// <summary>
		/// Both modes are fixed when the scene switch is asked for and cannot change afterwards.
		/// </summary>
		public GameSceneData(GameMode gameMode, GameUserMode gameUserMode)
		{
			GameMode = gameMode;
			GameUserMode = gameUserMode;
		}
	}
}
