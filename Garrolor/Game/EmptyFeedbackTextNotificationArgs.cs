namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about feedback event without text.
    /// </summary>
    public class EmptyFeedbackTextNotificationArgs : NotificationArgs
    {
        /// <summary>
        /// The text is passed through unchanged; this constructor does not force it empty.
        /// </summary>
        public EmptyFeedbackTextNotificationArgs(string text)
            : base(text)
        {
        }
    }
}
