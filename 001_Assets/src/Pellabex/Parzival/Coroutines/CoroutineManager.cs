/*
 * Runs coroutines through one shared instance on behalf of code that is not a MonoBehaviour. The
 * first instance to wake claims Instance and later ones leave it alone; OnDestroy clears it only
 * when the holder goes away. Every entry point first checks that this object's GameObject still
 * exists and otherwise does nothing or returns null. The delayed variants wait in real time, so
 * Time.timeScale does not stretch the delay.
 */
using System.Collections;
using UnityEngine;

namespace Pellabex.Parzival.Coroutines
{
	public class CoroutineManager : MonoBehaviour
	{
		public static CoroutineManager Instance { get; private set; }

		private void Awake()
		{
			if (Instance != null)
			{
				return;
			}

			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public Coroutine StartExternalCoroutine(string methodName)
		{
			// Unity's overloaded == reports a destroyed object as null, in which case no coroutine
			// starts and null is returned.
			if (gameObject == null || gameObject.Equals(null))
			{
				return null;
			}

			// A method name is resolved against this component's own methods, so it cannot start a
			// coroutine defined on another class.
			return StartCoroutine(methodName);
		}

		public Coroutine StartExternalCoroutine(IEnumerator routine)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return null;
			}

			return StartCoroutine(routine);
		}

		public Coroutine StartExternalCoroutine(string methodName, object value)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return null;
			}

			return StartCoroutine(methodName, value);
		}

		public void StartExternalCoroutineDelayed(string methodName, float delay)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StartCoroutine(InternalStartExternalCoroutineDelayed(methodName, delay));
		}

		private IEnumerator InternalStartExternalCoroutineDelayed(string methodName, float delay)
		{
			// WaitForSecondsRealtime ignores Time.timeScale, so a delay of 2 still takes 2 real
			// seconds while the game is paused at timeScale 0.
			yield return new WaitForSecondsRealtime(delay);
			StartCoroutine(methodName);
		}

		public void StartExternalCoroutineDelayed(IEnumerator routine, float delay)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StartCoroutine(InternalStartExternalCoroutineDelayed(routine, delay));
		}

		private IEnumerator InternalStartExternalCoroutineDelayed(IEnumerator routine, float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			StartCoroutine(routine);
		}

		public void StartExternalCoroutineDelayed(string methodName, object value, float delay)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StartCoroutine(InternalStartExternalCoroutineDelayed(methodName, value, delay));
		}

		private IEnumerator InternalStartExternalCoroutineDelayed(string methodName, object value, float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			StartCoroutine(methodName, value);
		}

		public void StopExternalCoroutine(string methodName)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			// Stopping by name only affects coroutines started through a name overload.
			StopCoroutine(methodName);
		}

		public void StopExternalCoroutine(IEnumerator routine)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StopCoroutine(routine);
		}

		public void StopExternalCoroutine(Coroutine coroutine)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StopCoroutine(coroutine);
		}

		public void StopExternalCoroutineDelayed(IEnumerator routine, float delay)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StartCoroutine(InternalStopExternalCoroutineDelayed(routine, delay));
		}

		private IEnumerator InternalStopExternalCoroutineDelayed(IEnumerator routine, float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			// Needs the same IEnumerator instance that was passed when the routine was started.
			StopCoroutine(routine);
		}

		public void StopExternalCoroutineDelayed(Coroutine coroutine, float delay)
		{
			if (gameObject == null || gameObject.Equals(null))
			{
				return;
			}

			StartCoroutine(InternalStopExternalCoroutineDelayed(coroutine, delay));
		}

		private IEnumerator InternalStopExternalCoroutineDelayed(Coroutine coroutine, float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			StopCoroutine(coroutine);
		}
	}
}
