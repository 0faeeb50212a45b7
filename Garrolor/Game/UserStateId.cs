/*
 * States a user can be in within a world, counted from WorldDefault at 0 up to Starter at 13,
 * followed by extra names for existing values.
 */
namespace Garrolor.Game
{
	public enum UserStateId
	{
		WorldDefault,
		NoWorldSelected,
		WorldInitRealmLocation,
		WorldRealmDestroyed,
		AttackedByBandits,
		GameOver,
		LochLess,
		LordIsParalized,
		Normal,
		NotInWorld,
		NotSet,
		Protected,
		Shadow,
		Starter,

		// Other versions' names.
		RealmSelection = WorldInitRealmLocation,
		/// <summary>
		/// Each extra name has the value it is set to, so RealmSelection through New all equal 2
		/// and Regular through Finished all equal 8; a switch cannot list two of these names for
		/// one value.
		/// </summary>
		SelectRealmPosition = WorldInitRealmLocation,
		Conquest = WorldInitRealmLocation,
		Battle = WorldInitRealmLocation,
		InProgress = WorldInitRealmLocation,
		New = WorldInitRealmLocation,
		Regular = Normal,
		Active = Normal,
		MapView = Normal,
		Finished = Normal,
	}
}
