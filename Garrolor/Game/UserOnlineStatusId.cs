/*
 * Online states; the default is Offline (0), not NotSet (2).
 */
namespace Garrolor.Game
{
	public enum UserOnlineStatusId
	{
		Offline,
		Online,
		NotSet,
	}
}
