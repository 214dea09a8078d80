/*
 * Connects Firebase push messaging, the notification permission prompt and local reminder
 * notifications. Init subscribes to Firebase token and message callbacks. A new token is posted to
 * the server through WebServiceManager.Shared, and both callbacks are rebroadcast through
 * EventManager. The prompt flow keeps its state in PlayerPrefs: notifications_enabled records the
 * answer, and last_notification_request holds the UTC ticks of the last prompt, which spaces out
 * later prompts. Reminder scheduling stores each platform notification id under its key so the
 * notification can be cancelled before it is scheduled again.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;

using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Platform;
using Pellabex.Parzival.UI;

using System;

using UnityEngine;

namespace Pellabex.Parzival.Notifications
{
    public class NotificationManager
    {
        public const string EventPushNotificationToken = "NotificationManager.PushNotificationToken";
        public const string EventPushNotificationMessage = "NotificationManager.PushNotificationMessage";

        public const string EventRequestNotificationPermission = "NotificationManager.RequestNotificationPermission";

        /// <summary>
        /// Each call adds the two handlers again, since += does not check for an existing
        /// subscription.
        /// </summary>
        public static void Init()
        {
            Firebase.Messaging.FirebaseMessaging.TokenReceived += OnFirebaseMessagingTokenReceived;
            Firebase.Messaging.FirebaseMessaging.MessageReceived += OnFirebaseMessagingMessageReceived;
        }

        private static void OnFirebaseMessagingTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
        {
            Debug.Log("[NotificationManager.OnFirebaseMessagingTokenReceived] token received");

            // Posts the token to the server before the event goes out; the dispatched event itself
            // does not carry the token.
            UpdateNotificationToken(token.Token);

            EventManager.Dispatch(null, EventPushNotificationToken);
        }

        private static void OnFirebaseMessagingMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
        {
            Debug.Log(string.Format("[NotificationManager.OnFirebaseMessagingMessageReceived] message id {0}", e.Message.MessageId));

            EventManager.Dispatch(null, EventPushNotificationMessage, e.Message.MessageId);
        }

        public static void TryShowNotificationsPopup()
        {
            // Prompts only while notifications are not enabled, and only after more than the
            // configured number of seconds since the last prompt.
            if (PlayerPrefs.GetInt("notifications_enabled", 0) == 0)
            {
                long nowTicks = DateTime.UtcNow.Ticks;
                // The config value is in seconds and a tick is 100 ns, so 86400 seconds becomes
                // 864,000,000,000 ticks.
                long timeBetweenRequests = ConfigManager.Config.TimeBetweenNotificationPermissionRequest * TimeSpan.TicksPerSecond;
                // With no stored time the default "0" makes the elapsed time the full current tick
                // count, so the first check always shows the prompt.
                long lastRequestTicks = Convert.ToInt64(PlayerPrefs.GetString("last_notification_request", "0"));

                if (nowTicks - lastRequestTicks > timeBetweenRequests)
                {
                    EnableNotificationsPopup();
                }
            }
        }

        public static void EnableNotificationsPopup()
        {
            UIManager.ShowNotificationPermissionPopup(EnableNotificationOnClose, EnableNotificationOnOptionSelected);
        }

        /// <summary>
        /// Closing the popup only restarts the wait; the enabled flag is left as it was.
        /// </summary>
        public static void EnableNotificationOnClose()
        {
            PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.Ticks.ToString());
            EventManager.Dispatch(null, EventRequestNotificationPermission, "closed", DateTime.UtcNow.Ticks);
        }

        public static void EnableNotificationOnOptionSelected(uint optionIndex)
        {
            // Option indices other than 0 and 1 change nothing.
            switch (optionIndex)
            {
                // No
                case 0:
                {
                    PlayerPrefs.SetInt("notifications_enabled", 0);
                    PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.Ticks.ToString());

                    PlatformUtils.CancelAllLocalNotifications();

                    EventManager.Dispatch(null, EventRequestNotificationPermission, "no", DateTime.UtcNow.Ticks);

                    break;
                }
                // Yes
                case 1:
                {
                    PlayerPrefs.SetInt("notifications_enabled", 1);
                    PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.Ticks.ToString());

                    EventManager.Dispatch(null, EventRequestNotificationPermission, "yes", DateTime.UtcNow.Ticks);
                    
                    // Subscribes to Firebase here, once the user has agreed, and then schedules
                    // reminders.
                    Init();
                    TryScheduleReminderLocalNotifications();

                    break;
                }
            }
        }

        private static void UpdateNotificationToken(string token)
        {
            UserUpdateNotificationsRequest data = new UserUpdateNotificationsRequest(token);
            // Requires WebServiceManager.Shared to be set beforehand; the request is sent without
            // callbacks.
            WebServiceManager.Shared.Request("user/update/notifications", data);
        }

        public const string ShortReminderNotificationKey = "short_reminder_notification";
        public const string LongReminderNotificationKey = "long_reminder_notification";

        public static void TryScheduleReminderLocalNotifications()
        {
            Debug.LogWarning("[NotificationManager.ScheduleReminderLocalNotifications]");

            if (ConfigManager.Config == null)
            {
                return;
            }

            // A time-only string parses to that time today in local time. The differences below
            // are then the seconds until that time, negative if it has already passed.
            DateTime shortReminderNotificationTime = DateTime.Parse(ConfigManager.Config.ShortNotificationLocalTime);
            DateTime longReminderNotificationTime = DateTime.Parse(ConfigManager.Config.LongNotificationLocalTime);

            double shortSecondsDiff = (shortReminderNotificationTime.Subtract(DateTime.Now)).TotalSeconds;
            double longSecondsDiff = (longReminderNotificationTime.Subtract(DateTime.Now)).TotalSeconds;

            // Adds the configured delay to the offset to the local time. For "18:00" at 17:00 with
            // a delay of 86400, shortSeconds is 90000, which is 18:00 the next day.
            int shortSeconds = (int)(ConfigManager.Config.ShortReminderNotificationTime + shortSecondsDiff);
            int longSeconds = (int)(ConfigManager.Config.LongReminderNotificationTime + longSecondsDiff);

            // The delays are computed first but used only when the player said yes and the config
            // enables reminders.
            if (PlayerPrefs.GetInt("notifications_enabled", 0) == 1 && ConfigManager.Config != null &&  ConfigManager.Config.ReminderNotifications)
            {
                Debug.LogWarning("[NotificationManager.ScheduleReminderLocalNotifications] scheduling notifications");

                ScheduleReminderLocalNotification(ShortReminderNotificationKey, shortSeconds);
                ScheduleReminderLocalNotification(LongReminderNotificationKey, longSeconds);
            }
        }

        public static void ScheduleReminderLocalNotification(string notificationKey, int seconds)
        {
            // Cancelling first keeps at most one pending notification per key.
            CancelReminderLocalNotification(notificationKey);

            int notificationId = PlatformUtils.ScheduleLocalNotification(
                notificationKey, 
                seconds,
                LocalisationManager.GetLocale("reminder_notification_title"),
                LocalisationManager.GetLocale("reminder_notification_subtitle"),
                LocalisationManager.GetLocale("reminder_notification_ticker"),
                string.Empty,
                "small_icon",
                "large_icon"
            );

            // Stores the platform id so CancelReminderLocalNotification can find it later.
            PlayerPrefs.SetInt(notificationKey, notificationId);
            PlayerPrefs.Save();
        }

        public static void CancelReminderLocalNotification(string notificationKey)
        {
            if (PlayerPrefs.HasKey(notificationKey))
            {
                int notificationId = PlayerPrefs.GetInt(notificationKey);

                PlatformUtils.CancelLocalNotification(notificationId);

                PlayerPrefs.DeleteKey(notificationKey);
                PlayerPrefs.Save();
            }
            else
            {              
                // Without a stored id, cancellation falls back to the key string itself.
                PlatformUtils.CancelLocalNotificationById(notificationKey);
            }
        }
    }
}
