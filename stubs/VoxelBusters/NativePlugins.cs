// Plain stand-in for VoxelBusters Native Plugins (the device's notifications, alerts and store links), not its code:
// the members the game calls. There is no device here: registering for remote notifications fails (reported
// through DidFinishRegisterForRemoteNotificationEvent), no remote notification arrives, local notifications are
// only kept until cancelled, an alert is written to the console and stays open until someone presses its button
// (nobody does unless a test calls NPBinding.UI.PressAlertButton), and a store link is only written to the console.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    [Flags]
    public enum NotificationType
    {
        None = 0,
        Badge = 1,
        Sound = 2,
        Alert = 4
    }

    public enum eNotificationRepeatInterval
    {
        NONE,
        MINUTE,
        HOUR,
        DAY,
        WEEK,
        MONTH,
        YEAR
    }

    public class CrossPlatformNotification
    {
        public class iOSSpecificProperties
        {
            public string AlertAction { get; set; }

            public bool HasAction { get; set; }

            public string LaunchImage { get; set; }
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }

            public string TickerText { get; set; }

            public string LargeIcon { get; set; }
        }

        public string AlertBody { get; set; }

        public DateTime FireDate { get; set; }

        public eNotificationRepeatInterval RepeatInterval { get; set; }

        public iOSSpecificProperties iOSProperties { get; set; }

        public AndroidSpecificProperties AndroidProperties { get; set; }

        public override string ToString()
        {
            return string.Format("[CrossPlatformNotification: AlertBody={0}, FireDate={1}, RepeatInterval={2}]", AlertBody, FireDate, RepeatInterval);
        }
    }

    public class NotificationService
    {
        public delegate void RegisterForRemoteNotificationCompletion(string deviceToken, string error);

        public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);

        private readonly List<CrossPlatformNotification> _localNotifications = new List<CrossPlatformNotification>();

        internal NotificationService()
        {
        }

        public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent;

        // Nothing raises it: no remote notification reaches this machine.
        public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent;

        // The stand-in's own: the local notifications scheduled and not cancelled (nothing fires them).
        public IList<CrossPlatformNotification> ScheduledLocalNotifications => _localNotifications.AsReadOnly();

        public NotificationType RegisteredNotificationTypes { get; private set; }

        public void RegisterNotificationTypes(NotificationType notificationTypes)
        {
            RegisteredNotificationTypes = notificationTypes;
        }

        // No device, so no push token: the registration reports its failure at once.
        public void RegisterForRemoteNotifications()
        {
            DidFinishRegisterForRemoteNotificationEvent?.Invoke(null, "Remote notifications are not supported on this platform");
        }

        // Returns the notification's id.
        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            _localNotifications.Add(notification);
            return notification.GetHashCode().ToString();
        }

        public void CancelAllLocalNotification()
        {
            _localNotifications.Clear();
        }
    }

    public class UI
    {
        public delegate void AlertDialogCompletion(string buttonPressed);

        private AlertDialogCompletion _openAlert;
        private string _openAlertButton;

        internal UI()
        {
        }

        // The alert is written to the console and stays open until its button is pressed.
        public void ShowAlertDialogWithSingleButton(string title, string message, string button, AlertDialogCompletion onCompletion)
        {
            Debug.Log(string.Format("Alert: {0}: {1} [{2}]", title, message, button));
            _openAlert = onCompletion;
            _openAlertButton = button;
        }

        // The stand-in's own, for tests: a person presses the open alert's button (false if no alert is open).
        public bool PressAlertButton()
        {
            AlertDialogCompletion completion = _openAlert;
            if (completion == null && _openAlertButton == null)
            {
                return false;
            }
            string button = _openAlertButton;
            _openAlert = null;
            _openAlertButton = null;
            completion?.Invoke(button);
            return true;
        }
    }

    public class Utility
    {
        internal Utility()
        {
        }

        // No store app here: the link is written to the console.
        public void OpenStoreLink(string applicationID)
        {
            Debug.Log("Open store link: " + applicationID);
        }
    }

    public static class NPBinding
    {
        public static NotificationService NotificationService { get; } = new NotificationService();

        public static UI UI { get; } = new UI();

        public static Utility Utility { get; } = new Utility();
    }

    public static class NPSettings
    {
        public class ApplicationSettings
        {
            // Set in the plugin's settings asset, which isn't here.
            public string StoreIdentifier { get; set; } = string.Empty;
        }

        public static ApplicationSettings Application { get; } = new ApplicationSettings();
    }
}
