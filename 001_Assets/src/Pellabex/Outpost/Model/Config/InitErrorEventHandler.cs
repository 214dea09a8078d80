namespace Pellabex.Outpost.Model.Config
{
	/// <summary>
	/// Raised by ConfigManager.InitError when the config or the game model could not be loaded.
	/// </summary>
	public delegate void InitErrorEventHandler(string error);
}
