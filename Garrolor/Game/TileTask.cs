/*
 * Tasks tied to the map keep a back-reference on what they stand on in step with each sync.
 * TileTask attaches to the map tile at its Position when built and after each sync, and detaches
 * on dispose. TileBuildingTask overrides that step to attach to the building with its id instead,
 * through the building's AttachTask and DetachTask. The concrete tasks keep the latest data
 * object, or just its level, and read their properties from it.
 */
namespace Garrolor.Game
{
	// A task on a tile: road building, the task of the tile it stands on; or a building's task (TileBuildingTask).
	public abstract class TileTask : Task
	{
		protected readonly TileMap _map;
		/// <summary>
		/// The tile whose task reference this task set; Tile may differ from it, since Tile reads
		/// the map at Position on each call.
		/// </summary>
		private TileInfo _owner;
		public TileInfo Tile { get { return _map.GetValue(Position); } }

		protected TileTask(TileMap map, TaskData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			AttachToTile();
		}

		internal void AttachTo(TileInfo tile)
		{
			if (_owner != tile)
			{
				// The old tile is cleared only if it still points to this task, so a tile that
				// another task has since taken keeps that task.
				if (_owner != null && _owner.Task == this)
				{
					_owner.ResetTaskReference(null);
				}
				_owner = tile;
				if (_owner != null)
				{
					_owner.ResetTaskReference(this);
				}
			}
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			// Position may have changed in the sync, so the reference moves to the tile now at it.
			AttachToTile();
		}

		protected override void Dispose(bool disposing)
		{
			AttachTo(null);
			base.Dispose(disposing);
		}

		protected virtual void AttachToTile()
		{
			var tile = _map.GetValue(Position);
			// A position with no tile in the map leaves the current attachment as it is.
			if (tile != null)
			{
				AttachTo(tile);
			}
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
	// It is the building's task, or waits in its queue while another one runs.
	public abstract class TileBuildingTask : TileTask
	{
		private TileBuilding _owner;

		private int _buildingId;
		/// <summary>
		/// Prefers the building the map holds under the current id, and falls back to the attached
		/// one when the map has none.
		/// </summary>
		public ITileBuilding Building { get { return _map.Buildings.GetValue(_buildingId) ?? _owner; } }

		protected TileBuildingTask(TileMap map, TileBuildingTaskData data, long timestamp)
			: base(map, data, timestamp)
		{
			_buildingId = data.BuildingId;
			// The base constructor already ran this override while _buildingId was still 0, so
			// this call is the one made with the real id.
			AttachToTile();
		}

		internal void AttachTo(TileBuilding building)
		{
			if (_owner != building)
			{
				// The old building drops the task before the new one takes it; either may be null.
				_owner?.DetachTask(this);
				_owner = building;
				_owner?.AttachTask(this);
			}
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			_buildingId = ((TileBuildingTaskData)data).BuildingId;
			AttachToTile();
		}

		protected override void Dispose(bool disposing)
		{
			// The cast selects the building overload, since a bare null would fit both AttachTo
			// overloads.
			AttachTo((TileBuilding)null);
			base.Dispose(disposing);
		}

		// It stands on its building, not on the tile. A building the server has not sent yet keeps the one the task is on.
		protected override void AttachToTile()
		{
			// The as cast makes a building of another ITileBuilding type count as absent.
			var building = _map.Buildings.GetValue(_buildingId) as TileBuilding;
			if (building != null)
			{
				AttachTo(building);
			}
		}
	}

	public sealed class TileBuildingConstruction : TileBuildingTask
	{
		/// <summary>
		/// The whole data object is kept and replaced on each sync, so Level and BuildingType read
		/// the latest values.
		/// </summary>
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
