/*
 * Pairs a config event with a start time and duration, all set once at construction.
 */
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
	public class SurvivaGameEvent
	{
		public int Time;
		public int Duration;
		public CMEvent CmEvent;

		public SurvivaGameEvent(int time, int duration, CMEvent cmEvent)
		{
			Time = time;
			Duration = duration;
			CmEvent = cmEvent;
		}
	}
}
