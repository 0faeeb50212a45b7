namespace Garrolor.Game
{
    /// <summary>
    /// Class contains the reason a route was stopped and the tile where it stopped.
    /// </summary>
    public sealed class StoppedRouteNotificationArgs : PositionableNotificationArgs
    {
        /// <summary>
        /// Text and tile are passed to the base unchanged.
        /// </summary>
        public StoppedRouteNotificationArgs(string text, TileId position)
            : base(text, position)
        {
        }
    }
}
