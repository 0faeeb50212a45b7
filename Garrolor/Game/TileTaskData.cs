/*
 * Sync payloads for the tile tasks, one per concrete task; each building task's payload derives
 * from TileBuildingTaskData, which supplies the building id.
 */
namespace Garrolor.Game
{
	public sealed class TileBuildingConstructionData : TileBuildingTaskData
	{
		public int Level { get; set; }
		public TileBuildingId Type { get; set; }
	}

	/// <summary>
	/// Derives from TaskData alone, so the road task it feeds attaches to a tile, not a building.
	/// </summary>
	public sealed class TileRoadsConstructionData : TaskData
	{
		public int Level { get; set; }
	}

	public sealed class RealmUpgradeData : TileBuildingTaskData
	{
		public RealmUpgradeId Type { get; set; }
		public int Level { get; set; }
	}

	public sealed class UnitUpgradeData : TileBuildingTaskData
	{
		public UnitTypeId Type { get; set; }
		public int Level { get; set; }
	}

	public sealed class UnitSpawnData : TileBuildingTaskData
	{
		public int Count { get; set; }
		public UnitTypeId Type { get; set; }
	}

	public sealed class HeroSpawnData : TileBuildingTaskData
	{
		public int CatalogId { get; set; }
		public HeroTypeId Type { get; set; }
	}
}
