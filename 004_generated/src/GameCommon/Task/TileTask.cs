namespace Garrolor.Game
{
	// A task on a tile: road building.
	public abstract class TileTask : Task
	{
		private readonly TileMap _map;
		public TileInfo Tile { get { return _map.GetValue(Position); } }

		protected TileTask(TileMap map, TaskData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
		}
	}

	public sealed class TileRoadsConstruction : TileTask
	{
		private int _level;
		public int Level { get { return _level; } }

		internal TileRoadsConstruction(TileMap map, TileRoadsConstructionData data, long timestamp)
			: base(map, data, timestamp)
		{
			_level = data.Level;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_level = ((TileRoadsConstructionData)data).Level;
		}
	}

	// A task run by a building: its construction, unit and hero spawns, unit and realm upgrades.
	public abstract class TileBuildingTask : Task
	{
		private readonly TileMap _map;

		private int _buildingId;
		public ITileBuilding Building { get { return _map.Buildings.GetValue(_buildingId); } }

		protected TileBuildingTask(TileMap map, TileBuildingTaskData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			_buildingId = data.BuildingId;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_buildingId = ((TileBuildingTaskData)data).BuildingId;
		}
	}

	public sealed class TileBuildingConstruction : TileBuildingTask
	{
		private TileBuildingConstructionData _data;
		public int Level { get { return _data.Level; } }
		public TileBuildingId BuildingType { get { return _data.Type; } }

		internal TileBuildingConstruction(TileMap map, TileBuildingConstructionData data, long timestamp)
			: base(map, data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_data = (TileBuildingConstructionData)data;
		}
	}

	public sealed class RealmUpgrade : TileBuildingTask
	{
		private RealmUpgradeData _data;
		public RealmUpgradeId Type { get { return _data.Type; } }
		public int TargetLevel { get { return _data.Level; } }

		internal RealmUpgrade(TileMap map, RealmUpgradeData data, long timestamp)
			: base(map, data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_data = (RealmUpgradeData)data;
		}
	}

	public sealed class UnitUpgrade : TileBuildingTask
	{
		private UnitUpgradeData _data;
		public UnitTypeId UnitType { get { return _data.Type; } }
		public int Level { get { return _data.Level; } }

		internal UnitUpgrade(TileMap map, UnitUpgradeData data, long timestamp)
			: base(map, data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_data = (UnitUpgradeData)data;
		}
	}

	public sealed class UnitSpawn : TileBuildingTask
	{
		private UnitSpawnData _data;
		public UnitTypeId UnitType { get { return _data.Type; } }
		public int Count { get { return _data.Count; } }

		internal UnitSpawn(TileMap map, UnitSpawnData data, long timestamp)
			: base(map, data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_data = (UnitSpawnData)data;
		}
	}

	public sealed class HeroSpawn : TileBuildingTask
	{
		private HeroSpawnData _data;
		public HeroTypeId HeroType { get { return _data.Type; } }
		public int CatalogId { get { return _data.CatalogId; } }

		internal HeroSpawn(TileMap map, HeroSpawnData data, long timestamp)
			: base(map, data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_data = (HeroSpawnData)data;
		}
	}
}
