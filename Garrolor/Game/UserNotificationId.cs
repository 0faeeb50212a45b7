/*
 * Notification kinds; the default is Disconnected (0), not NotSet (5).
 */
namespace Garrolor.Game
{
	public enum UserNotificationId
	{
		Disconnected,
		WorldFinished,
		RealmDestroyed,
		Maintenance,
		Inactive,
		NotSet,
		PlayerUnderAttack,
		WorldFinishReward,
	}
}
