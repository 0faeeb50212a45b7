namespace Garrolor.Game
{
	public enum UserStateId
	{
		WorldDefault,
		NoWorldSelected,
		WorldInitRealmLocation,
		WorldRealmDestroyed,
		Active,
		AttackedByBandits,
		Battle,
		Conquest,
		Finished,
		GameOver,
		InProgress,
		LochLess,
		LordIsParalized,
		MapView,
		New,
		Normal,
		NotInWorld,
		NotSet,
		Protected,
		Regular,
		Shadow,
		Starter,

		// Other versions' names.
		RealmSelection = WorldInitRealmLocation,
		SelectRealmPosition = WorldInitRealmLocation,
	}
}
