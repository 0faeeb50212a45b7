namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about system message.
    /// </summary>
    public class SystemMessageNotificationArgs : NotificationArgs
    {
        /// <summary>
        /// Text is shown as given; no localization or formatting happens here.
        /// </summary>
        public SystemMessageNotificationArgs(string text)
            : base(text)
        {
        }
    }
}
