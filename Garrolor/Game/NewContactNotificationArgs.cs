/*
 * Announces new contacts through a chat-linked notification. One constructor names a single user
 * and keeps their id; the other reports how many ids were given and passes 0 as the user id.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about new contact.
    /// </summary>
    public sealed class NewContactNotificationArgs : ChatNotificationArgs
    {
        /// <summary>
        /// Rich-text markup that wraps the inserted value in blue bold, e.g. name X becomes
        /// &lt;color=blue&gt;&lt;b&gt;X&lt;/b&gt;&lt;/color&gt;.
        /// </summary>
        private const string _userNotificationTextColorPattern = "<color=blue><b>{0}</b></color>";

        public NewContactNotificationArgs(string userName, int userId)
            : base(string.Empty, userId)
        {
            string coloredName = string.Format(_userNotificationTextColorPattern, userName);
            Text = string.Format("notifications.user_added_pattern".Localized(), coloredName);
        }

        public NewContactNotificationArgs(int[] userId)
            : base(string.Empty, 0)
        {
            // Only the array's length is shown, e.g. three ids give <color=blue><b>3</b></color>.
            string coloredCount = string.Format(_userNotificationTextColorPattern, userId.Length);
            Text = string.Format("notifications.many_users_add_pattern".Localized(), coloredCount);
        }
    }
}
