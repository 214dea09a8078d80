/*
 * Sends analytics events to Firebase and, when Unity Analytics is enabled, to Unity as well, and
 * writes each event to the Unity console. Init should run first so that Firebase dependencies are
 * resolved and collection is switched on. Custom properties are kept in a static dictionary and
 * also set as Firebase user properties. On every event they are merged into a copy of the event
 * data, then the optional processor runs, before the console line and the Unity event are built.
 * All state is static, so the instance constructor adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Firebase;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;

namespace Pellabex.Parzival.Analytics
{
    public class AnalyticManager
    {
        /// <summary>
        /// Properties merged into every event's Unity and console data; names are unique because
        /// AddCustomProperty uses Add.
        /// </summary>
        private static readonly Dictionary<string, object> customProperties = new Dictionary<string, object>();
        private static Action<IDictionary<string, object>> customPropertyProcessor;
        private static Action<Task> afk;
        private static DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

        public AnalyticManager()
        {
        }

        public static void Init()
        {
            // When dependencies are missing, collection is enabled only if the asynchronous fix
            // leaves them available; otherwise it stays off and nothing is reported.
            dependencyStatus = FirebaseApp.CheckDependencies();
            if (dependencyStatus != DependencyStatus.Available)
            {
                FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                {
                    dependencyStatus = FirebaseApp.CheckDependencies();
                    if (dependencyStatus == DependencyStatus.Available)
                    {
                        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
                    }
                });
            }
            else
            {
                FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
            }
        }

        public static void SetUserId(string userId)
        {
            // The Unity side also records a UserSignup event on every call, while Firebase
            // receives the id whether or not Unity Analytics is enabled.
            if (UnityEngine.Analytics.Analytics.enabled)
            {
                UnityEngine.Analytics.Analytics.SetUserId(userId);
                AnalyticsEvent.UserSignup(AuthorizationNetwork.Internal);
            }
            
            Firebase.Analytics.FirebaseAnalytics.SetUserId(userId);
        }

        public static void AddCustomProperty(string propertyName, object propertyValue)
        {
            // Adding a name that already exists throws ArgumentException, so a property cannot be
            // changed by calling this again; Firebase receives the value's ToString text.
            customProperties.Add(propertyName, propertyValue);
            
            Firebase.Analytics.FirebaseAnalytics.SetUserProperty(propertyName, propertyValue.ToString());
        }

        /// <summary>
        /// Only one processor is held: a new one replaces the previous one, and null turns
        /// processing off.
        /// </summary>
        public static void SetCustomPropertyProcessor(Action<IDictionary<string, object>> customPropertyProcessor)
        {
            AnalyticManager.customPropertyProcessor = customPropertyProcessor;
        }

        /// <summary>
        /// Shared buffer that is cleared on each params call; the dictionary overload copies it
        /// before merging custom properties, so it never holds them.
        /// </summary>
        private static readonly Dictionary<string, object> reusableEventData = new Dictionary<string, object>();
        
        /// <summary>
        /// Reads eventData as alternating key, value pairs. An odd trailing item is dropped: for
        /// ("score", 10, "won", true, "extra") the length goes from 5 to 4 and only score and won
        /// are sent. A repeated key throws from Add.
        /// </summary>
        public static void LogEvent(string eventName, bool unityAnalytics, params object[] eventData)
        {
            reusableEventData.Clear();
            
            var length = eventData.Length;
            if (length % 2 == 1)
            {
                length--;
            }
            
            for (var i = 0; i < length; i += 2)
            {
                reusableEventData.Add(eventData[i].ToString(), eventData[i + 1]);
            }
            
            LogEvent(eventName, unityAnalytics, reusableEventData);
        }

        public static void LogEvent(string eventName, bool unityAnalytics, Dictionary<string, object> eventData = null)
        {
            if (eventData == null)
            {
                eventData = new Dictionary<string, object>();
            }
            
            // Each value becomes a Firebase Parameter according to its type. Integers widen to
            // long; float, decimal and double become double; bool becomes 1 or 0; null becomes the
            // text "null"; anything else becomes its ToString. For example, won=true is sent as 1.
            var parameters = new Parameter[eventData.Keys.Count];

            var index = 0;
            foreach (var key in eventData.Keys)
            {
                var item = eventData[key];
                if (item == null)
                {
                    parameters[index] = new Parameter(key, "null");
                }
                else if (item is string s)
                {
                    parameters[index] = new Parameter(key, s);
                }
                else if (item is int i)
                {
                    parameters[index] = new Parameter(key, Convert.ToInt64(i));
                }
                else if (item is uint i32)
                {
                    parameters[index] = new Parameter(key, Convert.ToInt64(i32));
                }
                else if (item is long i64)
                {
                    parameters[index] = new Parameter(key, Convert.ToInt64(i64));
                }
                else if (item is float f)
                {
                    parameters[index] = new Parameter(key, Convert.ToDouble(f));
                }
                else if (item is decimal d)
                {
                    parameters[index] = new Parameter(key, Convert.ToDouble(d));
                }
                else if (item is double d64)
                {
                    parameters[index] = new Parameter(key, Convert.ToDouble(d64));
                }
                else if (item is bool b3)
                {
                    parameters[index] = new Parameter(key, (long)(b3 ? 1 : 0));
                }
                else
                {
                    parameters[index] = new Parameter(key, item.ToString());
                }

                index += 1;
            }
            
            // Firebase gets the event before custom properties are merged, so it carries only the
            // caller's keys.
            FirebaseAnalytics.LogEvent(eventName, parameters);
            
            // Copying keeps the caller's dictionary, or the shared buffer, free of the merged
            // custom properties.
            eventData = new Dictionary<string, object>(eventData);
            ApplyCustomProperties(eventData);

            var message = new StringBuilder();
            message.Append($"[AnalyticManager.LogEvent] sending {eventName}");
            foreach (var key in eventData.Keys)
            {
                message.Append($", {key}: {eventData[key]}");
            }
            Log(message);
            
            if (!UnityEngine.Analytics.Analytics.enabled)
            {
                return;
            }
            
            // Unity receives the merged dictionary rather than the converted parameters, and only
            // when unityAnalytics is true.
            if (unityAnalytics)
            {
                AnalyticsEvent.Custom(eventName, eventData);
            }
        }

        public static void LogIAP(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            // Firebase takes the amount as a float, while Unity's Transaction below takes the
            // original decimal.
            FirebaseAnalytics.LogEvent("iap", new Parameter[]
            {
                new Parameter("productId", productId),
                new Parameter("amount", (float)amount),
                new Parameter("currency", currency),
                new Parameter("receiptPurchaseData", receiptPurchaseData),
                new Parameter("signature", signature)
            });
            
            if (!UnityEngine.Analytics.Analytics.enabled)
            {
                return;
            }
            
            UnityEngine.Analytics.Analytics.Transaction(productId, amount, currency, receiptPurchaseData, signature);
        }

        private static void ApplyCustomProperties(IDictionary<string, object> eventData)
        {
            // A custom property overwrites an event key of the same name; the processor runs last,
            // so it sees the final data and may change it.
            foreach (var propertyName in customProperties.Keys)
            {
                eventData[propertyName] = customProperties[propertyName];
            }

            if (customPropertyProcessor == null)
            {
                return;
            }
            
            customPropertyProcessor(eventData);
        }

        public static void Log(object message)
        {
            Debug.Log(message);
        }
    
        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }
    
        public static void LogError(object message)
        {
            Debug.LogError(message);
        }
    }
}
