/*
 * Realm data for one user as received. UserRealm reads it, indexing UnitLevels by UnitTypeId,
 * BuildingLevels by TileBuildingId and Upgrades by RealmUpgradeId values.
 */
namespace Garrolor.Game
{
	public sealed class UserRealmInfo
	{
		public int UserId { get; set; }
		public int[] UnitLevels { get; set; }
		public int[] BuildingLevels { get; set; }
		public int[] Upgrades { get; set; }
		public int Rating { get; set; }
		public int Rank { get; set; }
		public TileId Capital { get; set; }
		public NeutralCapitalInfo[] NeutralCapitals { get; set; }
		/// <summary>
		/// UserRealm.TryGetBuff scans these in order and returns the first buff of a given type.
		/// </summary>
		public RealmBuffInfo[] Buffs { get; set; }
		public string EnemyPlayerName { get; set; }
		public string WorldUrl { get; set; }
		public ResourceArray[] DailyBonusArray { get; set; }
		public int DailyBonusMultiplier { get; set; }
		public bool DailyBonusAvailable { get; set; }
	}

	public sealed class NeutralCapitalInfo
	{
		public TileId Position { get; set; }
		public int WallsLevel { get; set; }
	}

	/// <summary>
	/// A struct, so TryGetBuff can return default(RealmBuffInfo) when no buff matches.
	/// </summary>
	public struct RealmBuffInfo
	{
		public RealmBuffId Type { get; set; }
		public long CreateTime { get; set; }
		public long Timeout { get; set; }
	}
}
