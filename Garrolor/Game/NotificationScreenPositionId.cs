namespace Garrolor.Game
{
    /// <summary>
    /// Screen position of a notification.
    /// </summary>
    public enum NotificationScreenPositionId
    {
        /// <summary>
        /// Aliases share these values, so a switch can't hold cases for both a name and its alias.
        /// A value's text may come out as any of its names.
        /// </summary>
        MiddleRight = 0,
        MiddleBottom = 1,
        MiddleTop = 2,

        // Other versions' names: the default notifications come in on the middle right.
        None = MiddleRight,
        Default = MiddleRight,
        Left = MiddleRight,
        Middle = MiddleRight,
        Center = MiddleRight,
        Bottom = MiddleBottom,
        Top = MiddleTop,
        TopCenter = MiddleTop,
    }
}
