/*
 * Wraps platform-specific services in static helpers: platform identifiers and a numeric build
 * version from Unity's Application, Google Play Games sign-in, and Android permission, sharing,
 * review and local-notification calls through the Etcetera plugin. Each permission request carries
 * an incrementing request code. The plugin hands that code back in its result event, and a single
 * handler, subscribed on first use, routes the result to the stored callback. Scheduled
 * notifications are tracked in a map from caller ids to plugin ids, so they can be cancelled by
 * either id. All state lives in static fields with no locking.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Model.Config;
using Prime31;
using UnityEngine;

namespace Pellabex.Parzival.Platform
{
    public class PlatformUtils
    {
        /// <summary>
        /// Callbacks keyed by the request code sent to the plugin. RequestPermissions fills it and
        /// the result handler reads it.
        /// </summary>
        private static readonly Dictionary<int, Action<string[], bool[]>> requestPermissionCallbacks = new Dictionary<int, Action<string[], bool[]>>();
        
        /// <summary>
        /// Guards the one-time subscription to the plugin's result event, so repeated requests do
        /// not add the handler again and fire callbacks twice.
        /// </summary>
        private static bool listeningForRequestPermissions = false;

        /// <summary>
        /// Starts at 0 and grows by one per request, whether or not a callback was given.
        /// </summary>
        private static int nextRequestPermissionCode = 0;
        
        public static int BuildVersion
        {
            // Strips every dot from the version string and parses the rest, so "1.2.3" gives 123
            // and "1.10.0" gives 1100. A version containing anything other than digits and dots
            // makes Convert.ToInt32 throw FormatException.
            get { return Convert.ToInt32(Application.version.Replace(".", string.Empty)); }
        }

        private static string platformId = null;
        public static string PlatformId
        {
            get
            {
                if(!string.IsNullOrEmpty(platformId))
                {
                    return platformId;
                }

                // The fallback is stored before the switch. After an unsupported platform throws
                // once, the field is non-empty, so later reads return the fallback instead of
                // throwing.
                platformId = "undefined";
                switch(Application.platform)
                {
                    case RuntimePlatform.Android:
                        platformId = "android";
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        platformId = "ios";
                        break;
                    case RuntimePlatform.WindowsPlayer:
                        platformId = "win";
                        break;
                    case RuntimePlatform.OSXPlayer:
                        platformId = "osx";
                        break;
                    case RuntimePlatform.LinuxPlayer:
                        platformId = "linux";
                        break;
                    case RuntimePlatform.WebGLPlayer:
                        platformId = "web";
                        break;
                    default:
                        // Editor platforms such as WindowsEditor and OSXEditor also land here,
                        // because only player platforms are listed.
                        throw new Exception(string.Format("[BootstrapManager.PlatformId] unsupported platform {0}", Application.platform));
                }
                return platformId;
            }
        }
        
        private static string caseSensitivePlatformId = null;
        public static string CaseSensitivePlatformId
        {
            get
            {
                if(!string.IsNullOrEmpty(caseSensitivePlatformId))
                {
                    return caseSensitivePlatformId;
                }

                // Same caching and fallback as PlatformId; only the spelling differs, e.g. "Mac"
                // here where PlatformId gives "osx".
                caseSensitivePlatformId = "undefined";
                switch(Application.platform)
                {
                    case RuntimePlatform.Android:
                        caseSensitivePlatformId = "Android";
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        caseSensitivePlatformId = "iOS";
                        break;
                    case RuntimePlatform.WindowsPlayer:
                        caseSensitivePlatformId = "Win";
                        break;
                    case RuntimePlatform.OSXPlayer:
                        caseSensitivePlatformId = "Mac";
                        break;
                    case RuntimePlatform.LinuxPlayer:
                        caseSensitivePlatformId = "Linux";
                        break;
                    case RuntimePlatform.WebGLPlayer:
                        caseSensitivePlatformId = "Web";
                        break;
                    default:
                        throw new Exception(string.Format("[BootstrapManager.CaseSensitivePlatformId] unsupported platform {0}", Application.platform));
                }
                return caseSensitivePlatformId;
            }
        }

        public static void Authenticate(Action<bool> callback)
        {
            // If the user is already signed in, this reports success at once and skips
            // re-initialising the platform.
            if (GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
            {
                callback.Invoke(true);
                return;
            }
            
            var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration
                .Builder()
                .Build();
            
            //Initialize and activate the platform
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            // Activate makes Play Games the platform behind UnityEngine.Social, which is why the
            // following lines go through Social.localUser.
            GooglePlayGames.PlayGamesPlatform.Activate();

            // The two-argument Authenticate with true is used only when the local user is a Play
            // Games user and the config flag SocialPlatformSilentAuth is set. Otherwise the plain
            // Social Authenticate runs, and the callback receives its success flag.
            if (UnityEngine.Social.localUser is GooglePlayGames.PlayGamesLocalUser && ConfigManager.Config.SocialPlatformSilentAuth)
            {
                ((GooglePlayGames.PlayGamesLocalUser) UnityEngine.Social.localUser).Authenticate(callback, true);
            }
            else
            {
                UnityEngine.Social.localUser.Authenticate(callback);
            }
        }
        
        public static void RequestPermissions(string[] permissions, Action<string[], bool[]> callback = null)
        {
            if (!listeningForRequestPermissions)
            {
                listeningForRequestPermissions = true;
                // Subscribed once and never removed in this class, so the handler stays for the
                // whole session.
                EtceteraAndroidManager.onRequestPermissionsResultEvent += EtceteraAndroidManagerOnRequestPermissionsResultEvent;
            }

            if (callback != null)
            {
                // Without a callback nothing is stored, and the handler ignores the result for
                // that code. The counter advances on every call, so Add never meets a duplicate
                // key.
                requestPermissionCallbacks.Add(nextRequestPermissionCode, callback);
            }
            
            // Post-increment: the first request is sent with code 0 and the counter moves to 1 for
            // the next one.
            EtceteraAndroid.requestPermissions(permissions, nextRequestPermissionCode++);
        }

        public static bool CheckPermission(string permission)
        {
            return EtceteraAndroid.checkSelfPermission(permission);
        }

        private static void EtceteraAndroidManagerOnRequestPermissionsResultEvent(EtceteraAndroidManager.PermissionsResult obj)
        {
            // Results whose code has no stored callback are dropped. After a callback is invoked,
            // its entry stays in the dictionary.
            if(requestPermissionCallbacks.ContainsKey(obj.requestCode))
            {
                requestPermissionCallbacks[obj.requestCode].Invoke(obj.permissions, obj.grantResults);
            }
        }

        public static void Share(string title, string content, string androidAction, string iOSUrl = null, string filePath = null)
        {
            // Forwards to the Android native share intent, passing content before title in the
            // plugin call.
            EtceteraAndroid.shareWithNativeShareIntent(content, title, androidAction, filePath);
        }

        public static void AskForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, float hoursBetweenPrompts, string title, string message, string iOSITunesAppId)
        {
            // hoursBetweenPrompts is rounded to a whole hour, e.g. 2.6 gives 3 and 2.4 gives 2.
            // hoursUntilFirstPrompt is already an int, so rounding leaves it unchanged.
            EtceteraAndroid.askForReview(launchesUntilPrompt, Mathf.RoundToInt(hoursUntilFirstPrompt), Mathf.RoundToInt(hoursBetweenPrompts), title, message, false);
        }

        public static void AskForReview(string title, string message, string iOSITunesAppId)
        {
            // Unlike the overload above, no launch or hour thresholds are passed to the plugin.
            EtceteraAndroid.askForReviewNow(title, message, false);
        }

        public static void OpenStoreReviewPage(string iOSITunesAppId)
        {
            EtceteraAndroid.openReviewPageInPlayStore(false);
        }

        /// <summary>
        /// Maps caller-chosen notification ids to the ids returned by the plugin.
        /// </summary>
        private static readonly Dictionary<string, int> localNotificationMap = new Dictionary<string, int>();
        public static int ScheduleLocalNotification(string id, int secondsFromNow, string title, string subtitle, string tickerText, string extraData = "", string smallIcon = "small_icon", string largeIcon = "large_icon", int requestCode = -1, bool vibrate = false)
        {
            var notificationConfig = new AndroidNotificationConfiguration(secondsFromNow, title, subtitle, tickerText)
            {
                extraData = extraData,
                smallIcon = smallIcon,
                largeIcon = largeIcon,
                requestCode = requestCode,
                vibrate = vibrate
            };
            var localNotificationId = EtceteraAndroid.scheduleNotification(notificationConfig);
            // Scheduling again under an existing id overwrites the stored plugin id. The earlier
            // notification stays scheduled and can then only be cancelled by its plugin id or by
            // CancelAllLocalNotifications.
            localNotificationMap[id] = localNotificationId;
            return localNotificationId;
        }

        public static bool CancelLocalNotificationById(string id)
        {
            // Unknown ids return false without calling the plugin.
            if (!localNotificationMap.ContainsKey(id))
            {
                return false;
            }

            // CancelLocalNotification already removes this entry from the map, so the Remove below
            // finds nothing and just returns false.
            CancelLocalNotification(localNotificationMap[id]);
            
            localNotificationMap.Remove(id);
            return true;
        }

        public static void CancelAllLocalNotifications()
        {
            // Cancels through the plugin only. localNotificationMap keeps its entries, so
            // CancelLocalNotificationById still finds them afterwards and returns true.
            EtceteraAndroid.cancelAllNotifications();
        }

        public static bool CancelLocalNotification(int localNotificationId)
        {
            bool result = false;
            // Linear search by value, since the map is keyed by caller id.
            foreach (var notification in localNotificationMap.Keys)
            {
                if (localNotificationMap[notification] != localNotificationId)
                {
                    continue;
                }

                // Removing while enumerating Keys works only because of the break right after it.
                // Continuing the loop would make the enumerator throw InvalidOperationException.
                localNotificationMap.Remove(notification);
                result = true;
                break;
            }
            
            // The plugin cancel runs even when no map entry matched. The return value only tells
            // whether the id was tracked.
            EtceteraAndroid.cancelNotification(localNotificationId);
            return result;
        }
    }
}
