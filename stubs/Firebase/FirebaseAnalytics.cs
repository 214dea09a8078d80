// Stand-in for Firebase.Analytics (Firebase Unity SDK, not served on NuGet): no analytics service here, so every call is
// recorded in public lists that a test can read.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public sealed class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public Parameter(string parameterName, double parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        // Stand-in only: what the parameter holds (string, long or double).
        public string Name { get; }
        public object Value { get; }

        public override string ToString() => Name + "=" + Value;
    }

    // Stand-in only: one recorded LogEvent call.
    public sealed class LoggedEvent
    {
        public LoggedEvent(string name, Parameter[] parameters)
        {
            Name = name;
            Parameters = parameters ?? new Parameter[0];
        }

        public string Name { get; }
        public Parameter[] Parameters { get; }
    }

    public static class FirebaseAnalytics
    {
        private static readonly object recordLock = new object();

        // Stand-in only: what the game handed over.
        public static readonly List<LoggedEvent> LoggedEvents = new List<LoggedEvent>();
        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();
        public static string UserId { get; private set; }
        public static bool CollectionEnabled { get; private set; }

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            lock (recordLock)
            {
                CollectionEnabled = enabled;
            }
        }

        public static void SetUserId(string userId)
        {
            lock (recordLock)
            {
                UserId = userId;
            }
        }

        public static void SetUserProperty(string name, string property)
        {
            lock (recordLock)
            {
                UserProperties[name] = property;
            }
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            lock (recordLock)
            {
                LoggedEvents.Add(new LoggedEvent(name, parameters));
            }
        }
    }
}
