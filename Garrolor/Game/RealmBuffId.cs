/*
 * Realm buff kinds, used as keys for IUserRealmInfo.TryGetBuff.
 */
namespace Garrolor.Game
{
	public enum RealmBuffId
	{
		Shield,
		Citadel,
		RealmProtection,
		RealmShield,
	}
}
