namespace Garrolor.Game
{
    /// <summary>
    /// Interface of notification service. Allows to show various kind of notifications.
    /// </summary>
    public interface INotificationService
    {
        bool Enabled { get; set; }

        /// <summary>
        /// Both overloads fall back to the middle-right screen position when none is given.
        /// </summary>
        void ShowNotification(string text, NotificationScreenPositionId position = NotificationScreenPositionId.MiddleRight);

        void ShowNotification(NotificationArgs args, NotificationScreenPositionId position = NotificationScreenPositionId.MiddleRight);

        void Clear();
    }
}
