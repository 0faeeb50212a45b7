namespace Garrolor.Game
{
	public enum UserNotificationId
	{
		Disconnected,
		WorldFinished,
		RealmDestroyed,
		Maintenance,
	}
}
