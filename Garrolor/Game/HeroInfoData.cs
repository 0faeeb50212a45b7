/*
 * Data holders for heroes. HeroInfoData extends unit data with a catalog id, level, stats and
 * type. HeroSpawnState bundles a spawn task with heroes and groups. HeroStoreItemData describes a
 * hero offered in the store, with its status, price and creation time.
 */
namespace Garrolor.Game
{
	public sealed class HeroInfoData : UnitBaseData
	{
		public int CatalogId { get; set; }
		public LevelInfo Level { get; set; }
		public int[] Stats { get; set; }
		public HeroTypeId Type { get; set; }
	}

	public sealed class HeroSpawnState
	{
		public HeroSpawnData Task { get; set; }
		public HeroInfoData[] Heroes { get; set; }
		public UnitGroupData[] Groups { get; set; }
	}

	public sealed class HeroStoreItemData : RemoteObjectData
	{
		public int HeroId { get; set; }
		public bool Enabled { get; set; }
		public HeroStoreItemStatusId Status { get; set; }
		public LevelInfo Level { get; set; }
		public int[] Stats { get; set; }
		public HeroTypeId Type { get; set; }
		public ResourceArray Price { get; set; }
		public int CreateTime { get; set; }
	}
}
