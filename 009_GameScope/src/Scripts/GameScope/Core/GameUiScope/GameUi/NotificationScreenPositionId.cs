namespace Garrolor.Game
{
    /// <summary>
    /// Screen position of a notification.
    /// </summary>
    public enum NotificationScreenPositionId
    {
        MiddleRight = 0,
        MiddleBottom = 1,
        MiddleTop = 2,
    }
}
