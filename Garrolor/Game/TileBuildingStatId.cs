/*
 * Building stat kinds valued 0 to 14 in order; RealmSize (7) and Realm_Size (10) are separate
 * values.
 */
namespace Garrolor.Game
{
	public enum TileBuildingStatId
	{
		Storage,
		Income,
		Limit,
		Health,
		UnitCapacity,
		Damage,
		DamageRadius,
		RealmSize,
		Attack_Radius,
		FoodLimit,
		Realm_Size,
		ResourceProduction,
		StorageCapacity,
		UnitsCapacity,
		VisionDistance,
	}
}
