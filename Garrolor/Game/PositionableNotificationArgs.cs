namespace Garrolor.Game
{
    /// <summary>
    /// Class contains text of notification and the position on the map where the mentioned event happened.
    /// </summary>
    public class PositionableNotificationArgs : NotificationArgs
    {
        /// <summary>
        /// Map tile where the event happened; derived classes may reassign it.
        /// </summary>
        public TileId Position { get; protected set; }

        public PositionableNotificationArgs(string text, TileId position)
            : base(text)
        {
            Position = position;
        }
    }
}
