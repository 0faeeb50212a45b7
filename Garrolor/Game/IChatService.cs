namespace Garrolor.Game
{
    /// <summary>
    /// Interface of chat service. Allows to manage chat window.
    /// </summary>
    public interface IChatService
    {
        /// <summary>
        /// Takes a user id such as ChatNotificationArgs.UserId.
        /// </summary>
        void OpenPrivateChat(int userId);

        void ClearNotifications();
    }
}
