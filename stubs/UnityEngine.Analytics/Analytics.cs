// Stand-in for UnityEngine.Analytics (Unity Analytics service, not rebuilt): no analytics service here, so every call is
// recorded in a public list that a test can read, and answers Ok.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public enum AuthorizationNetwork
    {
        None,
        Internal,
        Facebook,
        Twitter,
        Google,
        GameCenter
    }

    // Stand-in only: one recorded call (kind is "UserId", "Transaction", "UserSignup" or "Custom").
    public sealed class AnalyticsRecord
    {
        public AnalyticsRecord(string kind, string name, IDictionary<string, object> data)
        {
            Kind = kind;
            Name = name;
            Data = data;
        }

        public string Kind { get; }
        public string Name { get; }
        public IDictionary<string, object> Data { get; }
    }

    public static class Analytics
    {
        private static readonly object recordLock = new object();

        // Stand-in only: what the game handed over.
        public static readonly List<AnalyticsRecord> Records = new List<AnalyticsRecord>();

        public static bool enabled { get; set; } = true;

        public static AnalyticsResult SetUserId(string userId)
        {
            return Record("UserId", userId, null);
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            return Record("Transaction", productId, new Dictionary<string, object>
            {
                { "amount", amount },
                { "currency", currency },
                { "receiptPurchaseData", receiptPurchaseData },
                { "signature", signature }
            });
        }

        internal static AnalyticsResult Record(string kind, string name, IDictionary<string, object> data)
        {
            if (!enabled)
            {
                return AnalyticsResult.AnalyticsDisabled;
            }

            lock (recordLock)
            {
                Records.Add(new AnalyticsRecord(kind, name, data));
            }

            return AnalyticsResult.Ok;
        }
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult UserSignup(AuthorizationNetwork authorizationNetwork)
        {
            return Analytics.Record("UserSignup", "user_signup", new Dictionary<string, object> { { "authorization_network", authorizationNetwork.ToString() } });
        }

        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
        {
            // copy: the caller reuses its dictionary between events
            return Analytics.Record("Custom", eventName, eventData == null ? null : new Dictionary<string, object>(eventData));
        }
    }
}
