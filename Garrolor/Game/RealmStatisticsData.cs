/*
 * Plain data for realm state and statistics: resources, building storages, and four
 * used-versus-maximum limits for units, builders, storage and map signs.
 */
namespace Garrolor.Game
{
	public sealed class RealmInfoData
	{
	}

	public sealed class RealmStateInfo
	{
		public UserInfoData User { get; set; }
		public TileInfoData[] Tiles { get; set; }
		public TileBuildingInfoData[] Buildings { get; set; }
	}

	public sealed class RealmStatisticsData
	{
		public ResourceArray Resources { get; set; }
		public RealmLimits Limits { get; set; }
		public TileBuildingStorageInfo[] Storage { get; set; }
	}

	public sealed class RealmLimits
	{
		public LimitedValue UnitLimits { get; set; }
		public LimitedValue BuilderLimits { get; set; }
		public LimitedValue StorageLimits { get; set; }
		public LimitedValue MapSignLimits { get; set; }
	}

	/// <summary>
	/// LimitedValue is a struct, so one read from RealmLimits is a copy and must be assigned back
	/// for a change to stick.
	/// </summary>
	public struct LimitedValue
	{
		public int Value { get; set; }
		public int MaxValue { get; set; }
	}
}
