namespace Pellabex.Outpost.Model.Config
{
	/// <summary>
	/// Raised by ConfigManager.Init once the remote config and the game model are loaded.
	/// </summary>
	public delegate void InitEventHandler();
}
