/*
 * Realm upgrade kinds passed to IUserRealmInfo.GetRealmUpgradeLevel, valued 0 to 21 in order, so
 * Walls is the default.
 */
namespace Garrolor.Game
{
	public enum RealmUpgradeId
	{
		Walls,
		SeeOtherArmyDetails,
		SeeArmyOnNeighborTiles,
		Logistics,
		Pillager,
		Farming,
		Mining,
		Foresting,
		Engineering,
		AddWallToOldGarrolor,
		ArmyDetails,
		ArmyOnNeighborTiles,
		BuildPalaceWall,
		Health,
		Investigation,
		PalaceDefence,
		ScoutsTrainingLevel,
		Stronghold,
		Town,
		TroopsAttr6,
		Unkn,
		WallDefence,
	}
}
