/*
 * Keeps named integer counters in PlayerPrefs and dispatches an EventManager event whenever one
 * changes. The event name is the counter's storage key, e.g. "RoosterManager.RoosterUpdated:lives"
 * for id lives.
 */
namespace Pellabex.Parzival.Rooster
{
    using Pellabex.Parzival.Event;
    using UnityEngine;

    public static class RoosterManager
    {
        private const string EventRoosterUpdatedPrefix = "RoosterManager.RoosterUpdated";

        public static string GetRoosterPlayerPrefKey(string roosterId)
        {
            return string.Format("{0}:{1}", EventRoosterUpdatedPrefix, roosterId);
        }
            
        public static void UpdateRooster(string roosterId, int count)
        {
            // Unchanged values are neither written nor announced. An id never stored reads as 0,
            // so setting it to 0 writes nothing.
            if(GetRoosterCount(roosterId) == count)
            {
                return;
            }

            var key = GetRoosterPlayerPrefKey(roosterId);
            PlayerPrefs.SetInt(key, count);
            PlayerPrefs.Save();
			
            EventManager.Dispatch(null, key, roosterId, count);
        }
            
        public static void ConsumeRooster(string roosterId)
        {
            var value = GetRoosterCount(roosterId);
            // Stops at 0, so consuming an empty counter dispatches nothing.
            if(value == 0)
            {
                return;
            }
			
            UpdateRooster(roosterId, value - 1);
        }
		
        public static int GetRoosterCount(string roosterId)
        {
            // Builds the same key as GetRoosterPlayerPrefKey, and the two must stay in step.
            return PlayerPrefs.GetInt(string.Format("{0}:{1}", EventRoosterUpdatedPrefix, roosterId), 0);
        }
    }
}
