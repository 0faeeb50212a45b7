using System;

namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about notification.
    /// </summary>
    public class NotificationArgs : EventArgs
    {
        /// <summary>
        /// Subclasses building text from localized formats assign it after the base constructor.
        /// </summary>
        public string Text { get; protected set; }

        public NotificationArgs(string text)
        {
            Text = text;
        }
    }
}
