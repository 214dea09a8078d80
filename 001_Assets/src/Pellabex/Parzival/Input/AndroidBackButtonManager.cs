/*
 * Keeps a static registry of back-button handlers, each with a priority. When ProcessBackButton is
 * called, it runs only the handlers that share the highest registered priority. They run in
 * registration order until one returns true, which marks the press as handled and skips the rest.
 * Register and Unregister keep two parallel lists in step, so a callback and its priority always
 * share an index.
 */
using System;
using System.Collections.Generic;

namespace Pellabex.Parzival.Input
{
    public static class AndroidBackButtonManager
    {
        /// <summary>
        /// Parallel to priorities: entry i of each list belongs to the same registration.
        /// </summary>
        private static readonly List<Func<bool>> callbacks = new List<Func<bool>>();
        private static readonly List<int> priorities = new List<int>();

        public static void ProcessBackButton()
        {
            if (callbacks.Count <= 0)
            {
                return;
            }

            var maximumPriority = -1;
            for (var i = 0; i < callbacks.Count; i++)
            {
                if (priorities[i] > maximumPriority)
                {
                    maximumPriority = priorities[i];
                }
            }

            // Example: priorities [0, 2, 2] give a maximum of 2, so the first callback is skipped,
            // the second runs, and the third runs only if the second returned false.
            for (var i = 0; i < callbacks.Count; i++)
            {
                if (priorities[i] == maximumPriority)
                {
                    var processBackButton = callbacks[i].Invoke();
                    if (processBackButton)
                    {
                        break;
                    }
                }
            }
        }

        public static void Register(Func<bool> callback, int priority = 0)
        {
            // A delegate that is already registered is ignored, so its first priority stays in
            // force.
            if (callbacks.Contains(callback))
            {
                return;
            }

            callbacks.Add(callback);
            priorities.Add(priority);
        }

        public static void Unregister(Func<bool> callback)
        {
            if (!callbacks.Contains(callback))
            {
                return;
            }

            // The same index is removed from both lists so the remaining pairs stay aligned.
            var index = callbacks.IndexOf(callback);
            callbacks.RemoveAt(index);
            priorities.RemoveAt(index);
        }
    }
}
