namespace Pellabex.Outpost.Model.Persistence
{
	/// <summary>
	/// How the game scene was left (MainSceneData): normally, cancelled by the user, on a network error, or to play
	/// again. GameController.Cancel names the network error Error; OutpostApp handles it as Network.
	/// </summary>
	public enum GameControllerExitMode
	{
		Default,
		Cancel,
		Network,
		/// <summary>
		/// Error is an alias with the same value as Network, so a switch cannot list both as cases.
		/// </summary>
		Error = Network,
		Replay
	}
}
