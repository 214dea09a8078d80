using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using UnityEngine;

namespace Pellabex.Parzival.Time
{
	/// <summary>
	/// Runs registered per-frame callbacks from this behaviour's Update and LateUpdate, and runs
	/// named repeating timers on CoroutineManager. The lists are static, so every active instance
	/// invokes all callbacks.
	/// </summary>
	public class TimeManager : MonoBehaviour
	{
		public const string EventTimerTick = "TimeManager.TimerTick";
		public const string OneSecondTimer = "TimeManager.OneSecondTimer";

		public static event TimerTickEventHandler TimerTick;

		/// <summary>
		/// Mono behaviour update method to call update callbacks
		/// </summary>
		private void Update()
		{
			var deltaTime = UnityEngine.Time.deltaTime;
			// Walks backwards so a callback can unregister itself without the next one being
			// skipped.
			for (var i = updateCallbacks.Count - 1; i >= 0; --i)
				updateCallbacks[i].Invoke(deltaTime);
		}
		
		/// <summary>
		/// Register an update callback
		/// </summary>
		/// <param name="callback">Callback</param>
		/// <returns>Total amount of callbacks that are registered after registration of this callback</returns>
		public static int RegisterUpdateCallback(UpdateCallback callback)
		{
			// Delegate equality: the same method on the same target counts as already registered.
			if (updateCallbacks.Contains(callback))
			{
				LogWarning("[TimeManager.RegisterTimerCallback] callback is already registered");
			}
			else
			{
				updateCallbacks.Add(callback);
			}

			return updateCallbacks.Count;
		}

		/// <summary>
		/// Unregister an update callback
		/// </summary>
		/// <param name="callback">Callback</param>
		/// <returns>Total amount of callbacks that are registered after unregistration of this callback</returns>
		public static int UnregisterUpdateCallback(UpdateCallback callback)
		{
			if (!updateCallbacks.Contains(callback))
			{
				LogWarning("[TimeManager.UnregisterUpdateCallback] callback is not registered");
			}
			else
			{
				updateCallbacks.Remove(callback);
			}

			return updateCallbacks.Count;
		}

		/// <summary>
		/// Mono behaviour late-update method to call update callbacks
		/// </summary>
		private void LateUpdate()
		{
			var deltaTime = UnityEngine.Time.deltaTime;
			for (var i = lateUpdateCallbacks.Count - 1; i >= 0; --i)
				lateUpdateCallbacks[i].Invoke(deltaTime);
		}

		/// <summary>
		/// Register an late-update callback
		/// </summary>
		/// <param name="callback">Callback</param>
		/// <returns>Total amount of callbacks that are registered after registration of this callback</returns>
		public static int RegisterLateUpdateCallback(UpdateCallback callback)
		{
			if (lateUpdateCallbacks.Contains(callback))
			{
				LogWarning("[TimeManager.RegisterLateUpdateCallback] callback is already registered");
			}
			else
			{
				lateUpdateCallbacks.Add(callback);
			}

			return lateUpdateCallbacks.Count;
		}

		/// <summary>
		/// Unregister an update callback
		/// </summary>
		/// <param name="callback">Callback</param>
		/// <returns>Total amount of callbacks that are registered after unregistration of this callback</returns>
		public static int UnregisterLateUpdateCallback(UpdateCallback callback)
		{
			if (!lateUpdateCallbacks.Contains(callback))
			{
				LogWarning("[TimeManager.UnregisterLateUpdateCallback] callback is not registered");
			}
			else
			{
				lateUpdateCallbacks.Remove(callback);
			}

			return lateUpdateCallbacks.Count;
		}

		/// <summary>
		/// Start (or restart) a timer that dispatches events at specified intervals
		/// </summary>
		/// <param name="timerId">Timer identifier</param>
		/// <param name="intervalSeconds">Interval to dispatch (seconds)</param>
		public static void StartTimer(string timerId, float intervalSeconds)
		{
			// A restart stops the old coroutine and begins the interval from zero. Even without a
			// CoroutineManager to stop it, removing the map entry makes the old chain end after
			// its next tick.
			if (timerCoroutineMap.ContainsKey(timerId))
			{
				LogWarning(string.Format("[TimeManager.StartTimer] overriding timer {0}", timerId));

				var coroutineManager = CoroutineManager.Instance;
				if (coroutineManager != null) coroutineManager.StopExternalCoroutine(timerCoroutineMap[timerId]);
				timerCoroutineMap.Remove(timerId);
			}
			StartTimerCoroutine(timerId, intervalSeconds);
		}

		/// <summary>
		/// Stop a running timer
		/// </summary>
		/// <param name="timerId">Timer id</param>
		public static void StopTimer(string timerId)
		{
			if (!timerCoroutineMap.ContainsKey(timerId))
			{
				LogWarning(string.Format("[TimeManager.StopTimer] timer {0} is not started", timerId));
			}
			else
			{
				var coroutineManager = CoroutineManager.Instance;
				if (coroutineManager != null) coroutineManager.StopExternalCoroutine(timerCoroutineMap[timerId]);
				timerCoroutineMap.Remove(timerId);
			}
		}

		/// <summary>
		/// Stop all running timers
		/// </summary>
		public static void StopTimers()
		{
			// Copies the keys because StopTimer removes entries from the dictionary being
			// enumerated.
			foreach (var timerId in new List<string>(timerCoroutineMap.Keys))
			{
				StopTimer(timerId);
			}
		}

		/// <summary>
		/// Register a timer callback
		/// </summary>
		/// <param name="timerId">Timer id</param>
		/// <param name="callback">Callback</param>
		/// <returns>Total amount of callbacks that are registered after registration of this callback for this timerId</returns>
		public static int RegisterTimerCallback(string timerId, TimerCallback callback)
		{
			// Registering a callback does not start the timer; callbacks fire only while
			// StartTimer has a coroutine for this id.
			if (!timerCallbacks.ContainsKey(timerId)) timerCallbacks.Add(timerId, new List<TimerCallback>());

			if (timerCallbacks[timerId].Contains(callback))
			{
				LogWarning( string.Format("[TimeManager.RegisterTimerCallback] callback is already registered for timer {0}", timerId));
			}
			else
			{
				timerCallbacks[timerId].Add(callback);
			}

			return timerCallbacks[timerId].Count;
		}

		/// <summary>
		/// Unregister a timer callback 
		/// </summary>
		/// <param name="timerId">Timer id</param>
		/// <param name="callback">Callback</param>
		/// <returns>Total amount of callbacks that are registered after unregistration of this callback for this timerId</returns>
		public static int UnregisterTimerCallback(string timerId, TimerCallback callback)
		{
			if (!timerCallbacks.ContainsKey(timerId) || !timerCallbacks[timerId].Contains(callback))
			{
				LogWarning(string.Format("[TimeManager.UnregisterTimerCallback] callback is not registered for timer {0}", timerId));
				// -1 means no callback list exists for timerId, as distinct from an existing list
				// that is now empty.
				if (!timerCallbacks.ContainsKey(timerId)) return -1;
				return timerCallbacks[timerId].Count;
			}

			timerCallbacks[timerId].Remove(callback);

			var count = timerCallbacks[timerId].Count;
			// An emptied list is removed, so the id no longer counts as registered.
			if (count == 0) timerCallbacks.Remove(timerId);
			return count;
		}

		/// <summary>
		/// Unregister all timer callbacks for specified timer id
		/// </summary>
		/// <param name="timerId">Timer id</param>
		/// <returns>Total amount of callbacks that are registered after, should be 0 for specified timerId</returns>
		public static int UnregisterTimerCallbacks(string timerId)
		{
			if (!timerCallbacks.ContainsKey(timerId))
			{
				LogWarning(string.Format("[TimeManager.UnregisterTimerCallbacks] callbacks are not registered for timer {0}", timerId));
			}
			else
			{
				timerCallbacks[timerId].Clear();
			}

			return timerCallbacks.Count;
		}

		/// <summary>
		/// Unregister all timer callbacks for all timers
		/// </summary>
		public static void UnregisterTimerCallbacks()
		{
			// Clearing the inner lists leaves the key collection unchanged, so enumerating it
			// stays valid. The keys themselves are dropped afterwards.
			foreach (var timerId in timerCallbacks.Keys)
			{
				UnregisterTimerCallbacks(timerId);
			}
			timerCallbacks.Clear();
		}

		
		private static void StartTimerCoroutine(string timerId, float intervalSeconds)
		{
			var coroutine = CoroutineManager.Instance.StartExternalCoroutine(TimerCoroutine(timerId, intervalSeconds));
			timerCoroutineMap[timerId] = coroutine;
		}

		/// <summary>
		/// Each run waits once, fires, then starts a new coroutine for the next interval instead of
		/// looping. WaitForSecondsRealtime ignores Time.timeScale. With 0.5 s, ticks come about
		/// every 0.5 s of real time, plus frame latency that accumulates tick by tick.
		/// </summary>
		private static IEnumerator TimerCoroutine(string timerId, float intervalSeconds)
		{
			yield return new WaitForSecondsRealtime(intervalSeconds);
			// Read after the wait, when the map holds this run's handle. A null here means the
			// timer was stopped meanwhile.
			timerCoroutineMap.TryGetValue(timerId, out var coroutine);
			
			EventManager.Dispatch(null, EventTimerTick, timerId, intervalSeconds);
			if (TimerTick != null) TimerTick(timerId, intervalSeconds);

			if (timerCallbacks.ContainsKey(timerId))
			{
				// Runs newest-registered first, and a callback may unregister itself.
				for (var i = timerCallbacks[timerId].Count - 1; i >= 0; --i)
				{
					var timerCallback = timerCallbacks[timerId][i];
					timerCallback(timerId, intervalSeconds);
				}
			}

			// Reschedules only if this run is still the one in the map, so a StopTimer or a
			// restart made by a callback ends this chain.
			if (timerCoroutineMap.TryGetValue(timerId, out var current) && current == coroutine) StartTimerCoroutine(timerId, intervalSeconds);
		}

		public static void Log(object message)
		{
		}
		
		public static void LogWarning(object message)
		{
		}
		
		public static void LogError(object message)
		{
		}

		private static readonly List<UpdateCallback> updateCallbacks = new List<UpdateCallback>();
		private static readonly List<UpdateCallback> lateUpdateCallbacks = new List<UpdateCallback>();
		
		private static readonly Dictionary<string, UnityEngine.Coroutine> timerCoroutineMap = new Dictionary<string, UnityEngine.Coroutine>();
		private static readonly Dictionary<string, List<TimerCallback>> timerCallbacks = new Dictionary<string, List<TimerCallback>>();
	}
}
