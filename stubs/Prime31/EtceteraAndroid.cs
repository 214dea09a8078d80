// Stand-in for Prime31 Etcetera for Android (EtceteraAndroid, EtceteraAndroidManager, AndroidNotificationConfiguration;
// commercial Unity plug-in, not served on NuGet). No Android device here: local notifications are recorded in a public
// list (cancel removes them), share and review requests are recorded, no permission is held, and a permission request is
// answered on the next frame as a device whose user gives no answer would: every permission not granted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title;
        public string subtitle;
        public string tickerText;
        public string extraData;
        public string smallIcon;
        public string largeIcon;
        public int requestCode = -1;
        public bool vibrate;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }

    public class EtceteraAndroidManager
    {
        public class PermissionsResult
        {
            public int requestCode;
            public string[] permissions;
            public bool[] grantResults;
        }

        public static event Action<PermissionsResult> onRequestPermissionsResultEvent;

        internal static void RaiseRequestPermissionsResult(PermissionsResult result)
        {
            onRequestPermissionsResultEvent?.Invoke(result);
        }
    }

    public static class EtceteraAndroid
    {
        private static int nextNotificationId = 1;

        // Stand-in only: what the game handed over.
        public static readonly Dictionary<int, AndroidNotificationConfiguration> ScheduledNotifications = new Dictionary<int, AndroidNotificationConfiguration>();
        public static readonly List<string> Requests = new List<string>();

        public static void requestPermissions(string[] permissions, int requestCode)
        {
            Requests.Add("requestPermissions " + string.Join(",", permissions ?? new string[0]));
            var result = new EtceteraAndroidManager.PermissionsResult
            {
                requestCode = requestCode,
                permissions = permissions ?? new string[0],
                grantResults = new bool[permissions?.Length ?? 0]
            };
            Host.Post(() => EtceteraAndroidManager.RaiseRequestPermissionsResult(result));
        }

        public static bool checkSelfPermission(string permission)
        {
            return false;
        }

        public static void shareWithNativeShareIntent(string text, string subject, string chooserTitle, string pathToImage = null)
        {
            // Only the subject and text are recorded; chooserTitle and pathToImage are ignored and
            // nothing is shown, unlike the plug-in, which opens Android's share chooser.
            Requests.Add("share " + subject + ": " + text);
        }

        public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore = false)
        {
            Requests.Add("askForReview " + title);
        }

        public static void askForReviewNow(string title, string message, bool isAmazonAppStore = false)
        {
            Requests.Add("askForReviewNow " + title);
        }

        public static void openReviewPageInPlayStore(bool isAmazonAppStore = false)
        {
            Requests.Add("openReviewPageInPlayStore");
        }

        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            int id = nextNotificationId++;
            ScheduledNotifications[id] = config;
            return id;
        }

        public static void cancelNotification(int notificationId)
        {
            ScheduledNotifications.Remove(notificationId);
        }

        public static void cancelAllNotifications()
        {
            ScheduledNotifications.Clear();
        }
    }
}
