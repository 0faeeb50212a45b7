/*
 * Wraps the native plugin's notification service for the game: it registers the device for remote
 * pushes, forwards incoming pushes to listeners, and schedules or cancels local notifications.
 * OnInitialize must run before the plugin's static registration and receive events can reach this
 * object. Once the device token arrives without an error, a coroutine sends it to the game server.
 * OnDestroy detaches from those static events and drops all listeners.
 */
using System;
using UnityEngine;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using VoxelBusters.NativePlugins;


namespace Garrolor.Game
{
   public class PushNotificationServiceManager : UnityServiceManager
   {
      /// <summary>
      /// Explicit accessors keep the delegate in a private field so OnDestroy can clear every
      /// subscriber at once.
      /// </summary>
      public event Action<string> ReceiveRemoteNotification
      {
         add { _receiveRemoteNotification += value; }
         remove { _receiveRemoteNotification -= value; }
      }

      /// <summary>
      /// Only starts the native registration. The token comes back later through
      /// DidFinishRegisterForRemoteNotificationEvent, which needs OnInitialize to have subscribed
      /// first.
      /// </summary>
      public void RegistrationForPushNotification()
      {
         NPBinding.NotificationService.RegisterForRemoteNotifications();
      }

      public void RegisterDeferredLocalNotification(DateTime firePushTime, string notificationText)
      {
         var notification = CreateNotification(firePushTime, notificationText);
         NPBinding.NotificationService.ScheduleLocalNotification(notification);
      }

      public void CancelAllLocalPushNotification()
      {
         NPBinding.NotificationService.CancelAllLocalNotification(); 
      }

      protected override void OnInitialize()
      {
         base.OnInitialize();   

         NPBinding.NotificationService.RegisterNotificationTypes(_notificationType);
         NotificationService.DidFinishRegisterForRemoteNotificationEvent += DidFinishRegisterForRemoteNotificationEvent;
         NotificationService.DidReceiveRemoteNotificationEvent += DidReceiveRemoteNotificationEvent;
      }

      public override string Name 
      { 
        get { return "PushNotificationServiceManager"; }
      }

      /// <summary>
      /// The plugin's events are static, so without these removals they would keep calling handlers
      /// on this destroyed component.
      /// </summary>
      private void OnDestroy()
      {
         _receiveRemoteNotification = null;   

         NotificationService.DidFinishRegisterForRemoteNotificationEvent -= DidFinishRegisterForRemoteNotificationEvent;
         NotificationService.DidReceiveRemoteNotificationEvent -= DidReceiveRemoteNotificationEvent;
      }

      /// <summary>
      /// A failed server call only logs a warning, and the token is not sent again here.
      /// </summary>
      private IEnumerator RegistRequest(string tokenText)
      {
         var serverApi = ResolveDependency<IServerApi>();
         var request = serverApi.InitializePushNotifications(tokenText);
         yield return request.WaitHandle;

         if (!request.IsCompletedSuccessfully)
         {
            Debug.LogWarning("Notifications registration failed.");
         }
      }
      
      private void DidReceiveRemoteNotificationEvent (CrossPlatformNotification _notification) 
      {
         Debug.Log ("Received DidReceiveRemoteNotificationEvent : " + _notification.ToString());
         
         // The null check covers the case where no one has subscribed or OnDestroy has cleared the
         // listeners. Subscribers receive only the alert body text.
         if (_receiveRemoteNotification != null)
         {
            _receiveRemoteNotification.Invoke(_notification.AlertBody);
         }
      }
      
      private void DidFinishRegisterForRemoteNotificationEvent (string deviceToken, string error)
      {
         if (string.IsNullOrEmpty(error))
         {
            Debug.Log ("Device Token : " + deviceToken);
            StartCoroutine(RegistRequest(deviceToken));
         }
         else
         {
            Debug.Log ("Error in registering for remote notifications : " + error);
         }
      }

      /// <summary>
      /// Builds a one-shot notification. The same text fills the alert body, the iOS alert action
      /// and the Android ticker, while the Android title is the app's product name and both
      /// platforms point at the same icon file name.
      /// </summary>
      private CrossPlatformNotification CreateNotification (DateTime firePushTime, string notificationText)
      {
         // options specific to iOS
         var _iOSProperties	= new CrossPlatformNotification.iOSSpecificProperties();
         _iOSProperties.HasAction   = true;
         _iOSProperties.AlertAction = notificationText;

         _iOSProperties.LaunchImage = "NotificationAppIcon.png";
         
         // options specific to Android
         CrossPlatformNotification.AndroidSpecificProperties _androidProperties					= new CrossPlatformNotification.AndroidSpecificProperties();
         _androidProperties.ContentTitle = UnityEngine.Application.productName;
         _androidProperties.TickerText	= notificationText;
         _androidProperties.LargeIcon = "NotificationAppIcon.png";

         var _notification			= new CrossPlatformNotification()
         {
            AlertBody	= notificationText,
            FireDate	= firePushTime,
            RepeatInterval = eNotificationRepeatInterval.NONE,
            iOSProperties		= _iOSProperties,
            AndroidProperties	= _androidProperties
         };

         return _notification;
      }

      private Action<string> _receiveRemoteNotification;
      private NotificationType _notificationType = NotificationType.Badge | NotificationType.Sound | NotificationType.Alert;
   }

}
