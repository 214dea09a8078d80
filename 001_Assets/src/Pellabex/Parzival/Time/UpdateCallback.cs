namespace Pellabex.Parzival.Time
{
	/// <summary>
	/// A callback registered with TimeManager.RegisterUpdateCallback or RegisterLateUpdateCallback, called every
	/// frame with the frame's delta time.
	/// </summary>
	public delegate void UpdateCallback(float deltaTime);
}
