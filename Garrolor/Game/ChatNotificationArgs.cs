namespace Garrolor.Game
{
    /// <summary>
    /// A base class for any notification that can lead to a chat.
    /// </summary>
    public abstract class ChatNotificationArgs : NotificationArgs
    {
        /// <summary>
        /// Set to 0 by NewContactNotificationArgs when several users were added at once.
        /// </summary>
        public int UserId { get; protected set; }

        public ChatNotificationArgs(string text, int userId)
            : base(text)
        {
            UserId = userId;
        }
    }
}
