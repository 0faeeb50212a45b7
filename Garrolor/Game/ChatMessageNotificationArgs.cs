/*
 * Wraps a chat message as a notification tied to the sender's id.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about chat message.
    /// </summary>
    public sealed class ChatMessageNotificationArgs : ChatNotificationArgs
    {
        public ChatMessageNotificationArgs(string userName, string message, int userId)
            : base(string.Empty, userId)
        {
            // The pattern's {0} takes userName and {1} takes message, replacing the empty base
            // text.
            Text = string.Format("notifications.chat_message".Localized(), userName, message);
        }
    }
}
