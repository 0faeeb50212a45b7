namespace Garrolor.Game
{
	public enum UserStateId
	{
		WorldDefault,
		NoWorldSelected,
		WorldInitRealmLocation,
		WorldRealmDestroyed,
	}
}
