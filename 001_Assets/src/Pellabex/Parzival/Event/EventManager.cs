/*
 * A static, string-keyed event hub shared by the whole program. On adds persistent listeners, Once
 * adds listeners that fire on the next dispatch of that name only, and Unregister removes a
 * listener from both tables. Dispatch runs the one-shot list first, then the persistent list, then
 * the global Event with the name attached, so Event subscribers see every dispatch whether or not
 * the name has listeners.
 */
using System;
using System.Collections.Generic;

namespace Pellabex.Parzival.Event
{
    public static class EventManager
    {
        private static readonly Dictionary<string, List<Action<object, object, object>>> OnceCallbacks =
            new Dictionary<string, List<Action<object, object, object>>>();
        
        private static readonly Dictionary<string, List<Action<object, object, object>>> Callbacks =
            new Dictionary<string, List<Action<object, object, object>>>();

        public delegate void EventEventHandler(string eventName, object source, object data0, object data1);
        public static event EventEventHandler Event;

        public static int Once(string eventName, Action<object, object, object> callback)
        {
            if (!OnceCallbacks.ContainsKey(eventName))
            {
                OnceCallbacks[eventName] = new List<Action<object, object, object>>();
            }

            OnceCallbacks[eventName].Add(callback);
            // Returns the number of distinct event names that hold a one-shot list; for example,
            // two Once calls on "a" and one on "b" return 2.
            return OnceCallbacks.Count;
        }
        
        public static int On(string eventName, Action<object, object, object> callback)
        {
            if (!Callbacks.ContainsKey(eventName))
            {
                Callbacks[eventName] = new List<Action<object, object, object>>();
            }

            Callbacks[eventName].Add(callback);
            return Callbacks.Count;
        }

        public static void Unregister(string eventName, Action<object, object, object> callback)
        {
            if (OnceCallbacks.ContainsKey(eventName) && OnceCallbacks[eventName].Contains(callback))
            {
                OnceCallbacks[eventName].Remove(callback);
            }
     
            // Lists emptied by a removal stay in the dictionary. Dispatch later drops one-shot
            // keys, but persistent keys are never removed.
            if (!Callbacks.ContainsKey(eventName)) return;
            if (Callbacks[eventName].Contains(callback))
            {
                Callbacks[eventName].Remove(callback);
            }
        }

        public static void Dispatch(object source, string eventName, object data0 = null, object data1 = null)
        {
            if (OnceCallbacks.ContainsKey(eventName))
            {
                var onceList = OnceCallbacks[eventName];
                // The list is detached before any callback runs. A callback that calls Once for
                // the same name therefore lands in a fresh list and fires on the next dispatch,
                // not this one.
                OnceCallbacks.Remove(eventName);
                foreach (var once in onceList)
                {
                    once(source, data0, data1);
                }
            }
            
            if (Callbacks.ContainsKey(eventName))
            {
                // Iterates a copy, so callbacks may call On or Unregister for this name
                // mid-dispatch without breaking the enumeration.
                foreach (var cb in Callbacks[eventName].ToArray())
                {
                    cb(source, data0, data1);
                }
            }

            if (Event == null)
                return;
            
            Event(eventName, source, data0, data1);
        }
    }
}
