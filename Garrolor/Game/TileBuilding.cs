/*
 * Models the buildings on map tiles and the collection that holds them. A TileBuilding keeps the
 * server's info record and reads its position, owner and seed through the tile map, so those
 * values follow the tile instead of being stored on the building. Tasks come in through AttachTask
 * and leave through DetachTask. The first task becomes the running one and later tasks queue in
 * arrival order. When the running slot is cleared, the head of the queue takes its place. The
 * collection creates buildings from server data and answers every lookup by scanning all buildings
 * in order.
 */
using System.Collections.Generic;

namespace Garrolor.Game
{
	public interface ITileBuilding : IRemoteObjectInstance
	{
		TileBuildingId Type { get; }
		byte Level { get; }
		int UserId { get; }
		TileId Position { get; }
		TileInfo Tile { get; }
		TileBuildingStateId State { get; }
		byte IncomeSchemaIndex { get; set; }
		TileBuildingTask Task { get; }
		bool IsTaskAssigned { get; }
		TileBuildingTask[] QueuedTasks { get; }
		int Seed { get; }
	}

	public interface ITileBuildingCollection : IRemoteObjectEvents<ITileBuilding>, IEnumerable<ITileBuilding>
	{
		ITileBuilding GetBuilding(TileId position);
		ITileBuilding GetBuilding(TileBuildingId type, int userId);
		ITileBuilding[] GetBuildings(TileBuildingId type, int userId);
		int GetBuildingsCount(TileBuildingId type, int userId);
	}

	// A building on a tile; it runs one task at a time, the others wait in its queue.
	public sealed class TileBuilding : TaskOwner<TileBuildingTask>, ITileBuilding
	{
		private readonly TileMap _map;
		private TileBuildingInfoData _data;
		private readonly List<TileBuildingTask> _queue = new List<TileBuildingTask>();

		public TileBuildingId Type { get { return _data.Type; } }
		public byte Level { get { return (byte)_data.Level; } }
		public TileBuildingStateId State { get { return _data.State; } }
		public byte IncomeSchemaIndex { get; set; }
		public TileInfo Tile { get { return _map.GetValue(_data.TileId); } }
		public TileId Position { get { return _map.GetPosition(_data.TileId); } }
		/// <summary>
		/// A building whose tile the map does not hold reports user 0, the same value a neutral
		/// tile has.
		/// </summary>
		public int UserId { get { var tile = Tile; return tile != null ? tile.UserId : 0; } }
		/// <summary>
		/// Returns a copy, so callers cannot change the queue through it.
		/// </summary>
		public TileBuildingTask[] QueuedTasks { get { return _queue.ToArray(); } }
		// The building's look varies with its tile's seed.
		public int Seed { get { var tile = Tile; return tile != null ? tile.Seed : 0; } }

		/// <summary>
		/// A building the client creates before the server answers gets timestamp 0 and a record
		/// with only its tile id and type (see TileInfo.BeginCreateBuilding).
		/// </summary>
		internal TileBuilding(TileMap map, TileBuildingInfoData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			SyncBuilding(data);
		}

		/// <summary>
		/// Attaching the running task again, or a task already in the queue, has no effect.
		/// </summary>
		internal void AttachTask(TileBuildingTask task)
		{
			if (Task == null)
			{
				ResetTaskReference(task);
			}
			else if (Task != task && !_queue.Contains(task))
			{
				_queue.Add(task);
			}
		}

		/// <summary>
		/// Removing a task that is neither running nor queued changes nothing.
		/// </summary>
		internal void DetachTask(TileBuildingTask task)
		{
			if (Task == task)
			{
				ResetTaskReference(null);
			}
			else
			{
				_queue.Remove(task);
			}
		}

		// With the task gone the first queued one runs.
		protected internal override void ResetTaskReference(TileBuildingTask task)
		{
			// Only a cleared slot pulls from the queue; setting a specific task leaves the queue
			// untouched. Example: with A running and [B, C] queued, DetachTask(A) makes B run and
			// leaves [C].
			if (task == null && _queue.Count > 0)
			{
				task = _queue[0];
				_queue.RemoveAt(0);
			}
			base.ResetTaskReference(task);
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncBuilding(data as TileBuildingInfoData);
		}

		// Tasks the server does not know go away with the building; the others just lose it.
		protected override void Dispose(bool disposing)
		{
			// The loop runs over a snapshot with the running task first, so it never enumerates
			// _queue while the tasks are being released.
			var tasks = new List<TileBuildingTask>(_queue);
			if (Task != null)
			{
				tasks.Insert(0, Task);
			}
			foreach (var task in tasks)
			{
				if (task.IsInitialized)
				{
					task.AttachTo(null);
				}
				else
				{
					task.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void SyncBuilding(TileBuildingInfoData data)
		{
			_data = data;
			// Overwritten from the server value on every sync, which replaces any change made
			// locally through the setter.
			IncomeSchemaIndex = (byte)data.IncomeSchemaIndex;
		}
	}

	/// <summary>
	/// Each lookup scans every building in turn. Its cost grows with the number of buildings, and
	/// it returns the first match in enumeration order.
	/// </summary>
	public sealed class TileBuildingCollection : RemoteObjectCollection<ITileBuilding, TileBuildingInfoData>, ITileBuildingCollection
	{
		private readonly TileMap _map;

		internal TileBuildingCollection(TileMap map)
			: base(512)
		{
			_map = map;
		}

		/// <summary>
		/// Returns null when no building stands on the position.
		/// </summary>
		public ITileBuilding GetBuilding(TileId position)
		{
			foreach (var building in this)
			{
				if (building.Position == position)
				{
					return building;
				}
			}
			return null;
		}

		// The first building of the type the user has, or null.
		public ITileBuilding GetBuilding(TileBuildingId type, int userId)
		{
			foreach (var building in this)
			{
				if (building.Type == type && building.UserId == userId)
				{
					return building;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an empty array, never null, when nothing matches.
		/// </summary>
		public ITileBuilding[] GetBuildings(TileBuildingId type, int userId)
		{
			var buildings = new List<ITileBuilding>();
			foreach (var building in this)
			{
				if (building.Type == type && building.UserId == userId)
				{
					buildings.Add(building);
				}
			}
			return buildings.ToArray();
		}

		// The user has a building of the type.
		public bool Contains(TileBuildingId type, int userId)
		{
			return GetBuilding(type, userId) != null;
		}

		/// <summary>
		/// Counts the same matches GetBuildings would return, without building the array.
		/// </summary>
		public int GetBuildingsCount(TileBuildingId type, int userId)
		{
			int count = 0;
			foreach (var building in this)
			{
				if (building.Type == type && building.UserId == userId)
				{
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// Buildings arriving from the server are created here with the collection's map.
		/// </summary>
		protected override ITileBuilding CreateObject(TileBuildingInfoData data, long timestamp)
		{
			return new TileBuilding(_map, data, timestamp);
		}
	}
}
