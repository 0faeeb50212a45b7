/*
 * Holds a map tile's server state and turns player commands into local changes ahead of the
 * server's answer. Reads fall back to neutral defaults while a tile has no server record. Each
 * Begin call checks and changes local state, either attaching a new task or locking the tile or
 * its building. The matching End call releases the lock or drops the task that has no id, so every
 * Begin must be followed by its End with the server's success flag. The building is looked up
 * through the map on each access, except for one the client is creating.
 */
namespace Garrolor.Game
{
	// A map tile. Its task is its road construction; the tasks of its building are the building's.
	// Begin* starts a command at once on the client (a task with no id yet, or a lock) or returns null/false
	// when it is not allowed; End* takes the server's answer and drops what the client began if it failed.
	public sealed class TileInfo : TaskOwner<TileTask>
	{
		private readonly TileMap _map;

		private TileId _position;
		public TileId Position { get { return _position; } }

		private TileInfoData _data;
		private TileTypeId _type;
		public TileTypeId Type { get { return _type; } }
		public TileDecorationTypeId DecorationType { get { return _data != null ? _data.Decoration : TileDecorationTypeId.None; } }
		public int UserId { get { return _data != null ? _data.UserId : 0; } }
		public int Seed { get { return _data != null ? _data.Seed : 0; } }

		private int _roadsLevel;
		public int RoadsLevel { get { return _roadsLevel; } }
		public bool HasRoads { get { return RoadsLevel > 0; } }
		public bool IsCapital { get { return _data != null && _data.IsCapital; } }
		public TileRidgeId RidgeId { get { return _data != null ? (TileRidgeId)_data.RidgeId : TileRidgeId.Nothing; } }
		/// <summary>
		/// Without server data, a tile acts as its own ridge pivot.
		/// </summary>
		public TileId RidgePivot { get { return _data != null ? _data.RidgePivot : _position; } }
		public int ParentTileId { get { return _data != null ? _data.ParentTileId : 0; } }

		// A building the client began to create stands here until the server gives it an id.
		private TileBuilding _pendingBuilding;
		public ITileBuilding Building
		{
			get
			{
				// Once the pending building has an id or has been disposed it is forgotten, and
				// from then on every call looks the building up by position in the map's
				// collection.
				if (_pendingBuilding != null && (_pendingBuilding.Id != 0 || _pendingBuilding.IsDisposed))
				{
					_pendingBuilding = null;
				}
				// The pending building takes precedence over any building the collection holds at
				// this position.
				return _pendingBuilding ?? _map.Buildings.GetBuilding(_position);
			}
		}
		public bool HasBuilding { get { return Building != null; } }
		public TileBuildingId BuildingType { get { var building = Building; return building != null ? building.Type : TileBuildingId.None; } }
		/// <summary>
		/// Bonus chests are looked up by the tile's id, map signs by its position.
		/// </summary>
		public IBonusChest BonusChest { get { return _map.BonusChests.GetBonusChest(Id); } }
		public IMapSign MapSign { get { return _map.MapSigns.SelectOne(_position); } }

		public bool IsNetural { get { return UserId == 0; } }
		public bool IsNeturalCamp { get { return BuildingType == TileBuildingId.NeutralCamp; } }
		public bool IsNeutralPalace { get { return BuildingType == TileBuildingId.NeutralPalace; } }
		// A tile the server has sent; the others are only known by their position.
		public bool IsEnabled { get { return _data != null; } }
		public bool IsStronghold { get { return IsCapital || BuildingType == TileBuildingId.Stronghold; } }
		// A tile runs one task at a time, its roads; its building keeps the queue.
		public TileTask[] QueuedTasks { get { return new TileTask[0]; } }

		public bool IsPassable { get { return _type != TileTypeId.Water && _type != TileTypeId.Unreachable && _type != TileTypeId.Undefined; } }

		// A tile the map knows only by position, not yet sent by the server.
		internal TileInfo(TileMap map, TileId position, TileTypeId type)
		{
			_map = map;
			_position = position;
			_type = type;
		}

		/// <summary>
		/// The timestamp and the data go to the base; SyncTile then reads position, type and road
		/// level from the same data.
		/// </summary>
		internal TileInfo(TileMap map, TileInfoData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			SyncTile(data);
		}

		// The tile this one belongs to (ParentTileId), if it is known.
		public bool TryGetParentTile(out TileInfo parent)
		{
			// A ParentTileId of 0 means no parent; a non-zero id the map does not hold also gives
			// false.
			parent = ParentTileId != 0 ? _map.GetValue(ParentTileId) : null;
			return parent != null;
		}

		public void CalcPosition(ref float x, ref float y)
		{
			_map.CalcTilePosition(_position, out x, out y);
		}

		/// <summary>
		/// The result is relative to the map's pivot tile.
		/// </summary>
		public void CalcVertexPosition(byte vertexId, out float x, out float y)
		{
			TileHelpers.GetTileVertexPosition(_position, _map.PivotTileId, vertexId, out x, out y);
		}

		public TileInfo GetNeighbor(int side)
		{
			return _map.GetValue(_position.GetNeighborId(side));
		}

		// Tell the map's views the client changed the tile's building or roads.
		public void NotifyBulldingChanged()
		{
			// The building collection is notified about the current building first, then the map
			// about the tile.
			_map.Buildings.NotifyChanged(Building);
			_map.NotifyChanged(this);
		}

		public void NotifyRoadsChanged()
		{
			_map.NotifyChanged(this);
		}

		#region Building

		public TileBuildingConstruction BeginCreateBuilding(TileBuildingId type, int level)
		{
			// Fails while any building stands here, including one that is still pending.
			if (Building != null)
			{
				return null;
			}
			// The pending building has timestamp 0 and no id. Here it is kept only in
			// _pendingBuilding and is not added to the map's collection.
			_pendingBuilding = new TileBuilding(_map, new TileBuildingInfoData { TileId = Id, Type = type }, 0);
			// The construction task carries the position and the requested level and is attached
			// to the pending building.
			return BeginBuildingTask(_pendingBuilding, new TileBuildingConstruction(_map, new TileBuildingConstructionData { Position = _position, Type = type, Level = level }, 0));
		}

		public bool EndCreateBuilding(bool success)
		{
			// On success the pending building stays until it gets an id or is disposed. On failure
			// it is disposed here, and TileBuilding.Dispose also disposes its task that has no id.
			if (!success && _pendingBuilding != null)
			{
				_pendingBuilding.Dispose();
				_pendingBuilding = null;
			}
			return success;
		}

		public TileBuildingConstruction BeginUpgradeBuilding()
		{
			// An upgrade needs a building the server knows, not locked and with no running task.
			var building = GetIdleBuilding();
			if (building == null)
			{
				return null;
			}
			// Example: a level 2 building asks for level 3. The byte level is widened to int
			// before the addition, so level 255 asks for 256.
			return BeginBuildingTask(building, new TileBuildingConstruction(_map, new TileBuildingConstructionData { BuildingId = building.Id, Position = _position, Type = building.Type, Level = building.Level + 1 }, 0));
		}

		public bool EndUpgradeBuilding(bool success)
		{
			var building = Building;
			// Reads the building's running task at End time, so the construction is found only
			// while it is still the running task.
			return EndTask(success, building != null ? building.Task as TileBuildingConstruction : null);
		}

		public bool BeginDestroyBuilding()
		{
			// Destroying only locks the building; nothing is removed locally.
			return LockBuilding(GetIdleBuilding());
		}

		public bool EndDestroyBuilding(bool success)
		{
			return UnlockBuilding(success);
		}

		public bool BeginCancelBuilding()
		{
			var building = Building;
			// Only the building's running task can be named here, and LockBuilding also requires
			// it to have a server id.
			return building != null && LockBuilding(building.Task as TileBuildingConstruction);
		}

		public bool EndCancelBuilding(bool success)
		{
			return UnlockBuilding(success);
		}

		#endregion

		#region Roads

		public TileRoadsConstruction BeginUpgradeRoads()
		{
			// Roads use the tile's own task slot and lock, which are separate from the building's.
			if (IsLocked || IsTaskAssigned)
			{
				return null;
			}
			// Example: roads at level 1 ask for level 2.
			var task = new TileRoadsConstruction(_map, new TileRoadsConstructionData { Position = _position, Level = _roadsLevel + 1 }, 0);
			task.AttachTo(this);
			return task;
		}

		public bool EndUpgradeRoads(bool success)
		{
			return EndTask(success, Task as TileRoadsConstruction);
		}

		public bool BeginDestroyRoads()
		{
			// Needs existing roads and no running road task.
			if (IsLocked || IsTaskAssigned || !HasRoads)
			{
				return false;
			}
			SetLocked(true);
			return true;
		}

		// The server answers with no state: the roads are gone once it agrees.
		public bool EndDestroyRoads(bool success)
		{
			// The lock is released whatever the answer; only success clears the roads locally.
			SetLocked(false);
			if (success)
			{
				_roadsLevel = 0;
			}
			return success;
		}

		public bool BeginCancelRoads()
		{
			var task = Task as TileRoadsConstruction;
			// A road task still without a server id cannot be cancelled; only a failed
			// EndUpgradeRoads drops it.
			if (IsLocked || task == null || !task.IsInitialized)
			{
				return false;
			}
			SetLocked(true);
			return true;
		}

		public bool EndCancelRoads(bool success)
		{
			// Only the lock is released; the road task stays attached either way.
			SetLocked(false);
			return success;
		}

		#endregion

		#region Units and realm

		// Unit spawns queue up behind each other; the other building tasks need an idle building.
		public UnitSpawn BeginCreateUnit(UnitTypeId unitType, int count)
		{
			var building = GetKnownBuilding();
			// Example: a building already running a UnitSpawn accepts another spawn, while one
			// running any other kind of task refuses it.
			if (building == null || building.IsLocked || (building.IsTaskAssigned && !(building.Task is UnitSpawn)))
			{
				return null;
			}
			return BeginBuildingTask(building, new UnitSpawn(_map, new UnitSpawnData { BuildingId = building.Id, Position = _position, Type = unitType, Count = count }, 0));
		}

		public bool EndCreateUnit(bool success, UnitSpawn task)
		{
			return EndTask(success, task);
		}

		public bool BeginCancelUnit(UnitSpawn task)
		{
			// The spawn must have a server id and belong to this tile's known building.
			return LockBuilding(task);
		}

		public bool EndCancelUnit(bool success, UnitSpawn task)
		{
			return UnlockBuilding(success);
		}

		public HeroSpawn BeginCreateHero(HeroStoreItem hero)
		{
			var building = GetIdleBuilding();
			// A null store item fails the same way a missing idle building does.
			if (building == null || hero == null)
			{
				return null;
			}
			// The hero type and the catalog id both come from the store item.
			return BeginBuildingTask(building, new HeroSpawn(_map, new HeroSpawnData { BuildingId = building.Id, Position = _position, Type = hero.Type, CatalogId = hero.Id }, 0));
		}

		public bool EndCreateHero(bool success, HeroSpawn task)
		{
			return EndTask(success, task);
		}

		public bool BeginCancelHero()
		{
			var building = Building;
			// Only a hero spawn that is the building's running task can be cancelled, since the
			// task is read from the building and not passed in.
			return building != null && LockBuilding(building.Task as HeroSpawn);
		}

		public bool EndCancelHero(bool success, HeroSpawn task)
		{
			return UnlockBuilding(success);
		}

		public UnitUpgrade BeginUpgradeUnit(UnitTypeId unitType, int level)
		{
			var building = GetIdleBuilding();
			if (building == null)
			{
				return null;
			}
			return BeginBuildingTask(building, new UnitUpgrade(_map, new UnitUpgradeData { BuildingId = building.Id, Position = _position, Type = unitType, Level = level }, 0));
		}

		public bool EndUpgradeUnit(bool success, UnitUpgrade task)
		{
			return EndTask(success, task);
		}

		public bool BeginCancelUpgradeUnit(UnitUpgrade task)
		{
			return LockBuilding(task);
		}

		public bool EndCancelUpgradeUnit(bool success, UnitUpgrade task)
		{
			return UnlockBuilding(success);
		}

		public RealmUpgrade BeginRealmUpgrade(RealmUpgradeId upgrade, int level)
		{
			var building = GetIdleBuilding();
			if (building == null)
			{
				return null;
			}
			return BeginBuildingTask(building, new RealmUpgrade(_map, new RealmUpgradeData { BuildingId = building.Id, Position = _position, Type = upgrade, Level = level }, 0));
		}

		public bool EndRealmUpgrade(bool success, RealmUpgrade task)
		{
			return EndTask(success, task);
		}

		public bool BeginCancelRealmUpgrade(RealmUpgrade task)
		{
			return LockBuilding(task);
		}

		public bool EndCancelRealmUpgrade(bool success, RealmUpgrade task)
		{
			return UnlockBuilding(success);
		}

		#endregion

		#region Boost

		// A task the server knows, of the tile or of its building.
		public bool BeginBoostTask(Task task)
		{
			// A tile task that is not a building task locks the tile itself and must be its
			// running task with a server id. Any other task goes to the building lock, where a
			// task that is not a building task becomes null and fails.
			if (task is TileTask && !(task is TileBuildingTask))
			{
				if (task != Task || !task.IsInitialized || IsLocked)
				{
					return false;
				}
				SetLocked(true);
				return true;
			}
			return LockBuilding(task as TileBuildingTask);
		}

		public bool EndBoostTask(bool success, Task task)
		{
			// Must take the same branch as BeginBoostTask so that the same lock is released.
			if (task is TileTask && !(task is TileBuildingTask))
			{
				SetLocked(false);
				return success;
			}
			return UnlockBuilding(success);
		}

		#endregion

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncTile(data as TileInfoData);
		}

		private void SyncTile(TileInfoData data)
		{
			// The whole record is kept for the getters that read it.
			_data = data;
			_position = data.Position;
			_type = data.Type;
			_roadsLevel = data.RoadLevel;
		}

		// The building the server knows on this tile.
		private TileBuilding GetKnownBuilding()
		{
			// A pending building has id 0 and is never returned here, so commands other than
			// creation must wait for the server's id.
			var building = Building as TileBuilding;
			return building != null && building.Id != 0 ? building : null;
		}

		private TileBuilding GetIdleBuilding()
		{
			var building = GetKnownBuilding();
			return building != null && !building.IsLocked && !building.IsTaskAssigned ? building : null;
		}

		private static T BeginBuildingTask<T>(TileBuilding building, T task) where T : TileBuildingTask
		{
			// Returns the same task object that the caller passed in, now attached.
			task.AttachTo(building);
			return task;
		}

		// A failed command drops the task the client began.
		private static bool EndTask(bool success, Task task)
		{
			// A task with a server id is left in place even on failure; only one still without an
			// id is disposed.
			if (!success && task != null && !task.IsInitialized)
			{
				task.Dispose();
			}
			return success;
		}

		// Locks the building for a command on one of its tasks the server knows.
		private bool LockBuilding(TileBuildingTask task)
		{
			var building = GetKnownBuilding();
			// The task must have a server id and belong to this tile's known building, so a task
			// from another tile fails.
			if (task == null || !task.IsInitialized || task.Building != building)
			{
				return false;
			}
			return LockBuilding(building);
		}

		private static bool LockBuilding(TileBuilding building)
		{
			// A building that is already locked fails, so two commands cannot hold the same
			// building lock at once.
			if (building == null || building.IsLocked)
			{
				return false;
			}
			building.SetLocked(true);
			return true;
		}

		private bool UnlockBuilding(bool success)
		{
			// Unlocks whatever building the tile has now, pending or known, whatever the answer.
			var building = Building as TileBuilding;
			if (building != null)
			{
				building.SetLocked(false);
			}
			return success;
		}
	}
}
