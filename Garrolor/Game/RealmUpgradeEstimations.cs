/*
 * Tables of game settings sent from the server. Realm upgrades nest as upgrade types, each tied to
 * a building and holding level entries. Each entry has costs from UpgradeCosts plus a bonus
 * multiplier, a building level and health, and a single CancelMultiplier sits beside the types.
 * The other classes hold a new user's start resources and buildings, XP and rating amounts, and
 * two shield time settings.
 */
namespace Garrolor.Game
{
	public sealed class RealmUpgradeEstimations
	{
		public RealmUpgradeTypeEstimations[] Upgrades { get; set; }
		public float CancelMultiplier { get; set; }
	}

	public sealed class RealmUpgradeTypeEstimations
	{
		public RealmUpgradeLevelEstimations[] LevelEstimations { get; set; }
		public TileBuildingId Building { get; set; }
		public RealmUpgradeId Type { get; set; }
	}

	public sealed class RealmUpgradeLevelEstimations : UpgradeCosts
	{
		public float BonusMultiplier { get; set; }
		public int BuildingLevel { get; set; }
		public int Health { get; set; }
	}

	public sealed class UserEstimations
	{
		public ResourceArray StartResources { get; set; }
		public ResourceArray FbLoginResources { get; set; }
		public TileBuildingId[] StartBuildings { get; set; }
		public UserXpEstimations XpEstimations { get; set; }
		public SqrEstimations RealmSizeEstimations { get; set; }
		public UserShieldEstimations ShieldSettings { get; set; }
	}

	public sealed class UserXpEstimations
	{
		public int CaptureTileXp { get; set; }
		public SqrEstimations RealmUpgradeXp { get; set; }
		public SqrEstimations[] UnitKillXp { get; set; }
		public SqrEstimations[] UnitUpgradeXp { get; set; }
		public SqrEstimations[] UnitCreateXp { get; set; }
		public SqrEstimations[] BuildingUpgradeXp { get; set; }
		public SqrEstimations LevelXp { get; set; }
		public SqrEstimations BattleWinXp { get; set; }
		public SqrEstimations BattleLostXp { get; set; }
	}

	public sealed class UserShieldEstimations
	{
		public int FirstLoginTime { get; set; }
		public int ResetTime { get; set; }
	}

	public sealed class RatingEstimations
	{
		public int CaptureTileRating { get; set; }
		public int CreateHeroRating { get; set; }
		public SqrEstimations RoadUpgradeRating { get; set; }
		public SqrEstimations[] RealmUpgradeRating { get; set; }
		public SqrEstimations[] UnitCreateRating { get; set; }
		public SqrEstimations[] UnitUpgradeRating { get; set; }
		public SqrEstimations[] BuildingUpgradeRating { get; set; }
	}
}
