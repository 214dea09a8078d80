namespace Pellabex.Parzival.Time
{
	/// <summary>
	/// Raised by TimeManager.TimerTick each time a started timer fires.
	/// </summary>
	public delegate void TimerTickEventHandler(string timerId, float intervalSeconds);
}
