namespace Pellabex.Parzival.Time
{
	/// <summary>
	/// A callback registered with TimeManager.RegisterTimerCallback, called each time its timer fires.
	/// </summary>
	public delegate void TimerCallback(string timerId, float intervalSeconds);
}
