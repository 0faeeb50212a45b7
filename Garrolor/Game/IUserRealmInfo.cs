/*
 * Read view of one user's realm: capital position and distance, rating, rank, shield state and
 * neutral capitals, plus level lookups for walls, unit types, buildings, buffs and upgrades. Sync
 * applies a UserRealmInfo snapshot with a timestamp and returns a bool.
 */
namespace Garrolor.Game
{
	public interface IUserRealmInfo
	{
		// properties:
		TileId CapitalPosition { get; }
		int CapitalDistance { get; }
		int Rating { get; }
		int Rank { get; }
		bool IsUnderShieldProtection { get; }
		string EnemyPlayerName { get; }

		NeutralCapitalInfo[] NeutralCapitals { get; }

		int GetWallsLevel(ITileBuilding realmCapital);
		int GetUnitTypeLevel(UnitTypeId unitType);
		int GetMinBuildingConstructionLevel(TileBuildingId buildingType);

		bool TryGetBuff(RealmBuffId buffId, out RealmBuffInfo buffInfo);
		int GetRealmUpgradeLevel(RealmUpgradeId upgradeId, ITileBuilding realmCapital = null);

		bool Sync(UserRealmInfo data, long timestamp);
	}
}
