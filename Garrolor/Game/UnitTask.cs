/*
 * A base for unit group tasks and its kinds: routes, NPC moves, instant moves, merges, tile
 * captures and battles. A task either starts on the client from a group and target or is built
 * from server data and re-synced. In both paths it links itself to its group so the group's Task
 * points back at it, and it unlinks on dispose. Routes hold the path and per-tile waypoints.
 * Battles expose server battle data, with fallbacks while none has arrived.
 */
using System;
using System.Linq;

namespace Garrolor.Game
{
	// A task of a unit group: begun by the client (no id yet) or sent by the server.
	public abstract class UnitTask : Task
	{
		private readonly UnitGroupManager _groupManager;

		private UnitGroup _group;
		public UnitGroup Group { get { return _group; } }

		private int _targetGroupId;
		/// <summary>
		/// The target group is kept by id and looked up on each read, so a group replaced or
		/// removed in the manager shows at once; with no manager, as in tasks of no group, it reads
		/// null.
		/// </summary>
		public UnitGroup TargetGroup { get { return _groupManager != null ? _groupManager.GetValue(_targetGroupId) : null; } }

		private TileId _initialPosition;
		public TileId InitialPosition { get { return _initialPosition; } }

		private TileId _targetPosition;
		public TileId TargetPosition { get { return _targetPosition; } }

		public abstract UnitTaskTypeId Type { get; }

		protected UnitTask(UnitGroupManager groupManager, UnitGroup group, UnitGroup targetGroup, TileId targetPosition)
		{
			_groupManager = groupManager;
			_targetGroupId = targetGroup != null ? targetGroup.Id : 0;
			// The task starts where the group stands now, and later moves of the group leave
			// InitialPosition unchanged.
			_initialPosition = group.Position;
			_targetPosition = targetPosition;
			SetPosition(group.Position);
			AssignGroup(group);
		}

		// A task of no group yet, e.g. a route shown before it is sent.
		protected UnitTask(TileId initialPosition, TileId targetPosition)
		{
			_initialPosition = initialPosition;
			_targetPosition = targetPosition;
			SetPosition(initialPosition);
		}

		protected UnitTask(UnitGroupManager groupManager, UnitTaskData data, long timestamp)
			: base(data, timestamp)
		{
			_groupManager = groupManager;
			SyncUnitTask(data);
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			// The cast gives null for data of another type, and SyncUnitTask reads its fields, so
			// callers must pass UnitTaskData.
			SyncUnitTask(data as UnitTaskData);
		}

		protected override void Dispose(bool disposing)
		{
			AssignGroup(null);
			base.Dispose(disposing);
		}

		private void SyncUnitTask(UnitTaskData data)
		{
			_initialPosition = data.InitialPosition;
			_targetPosition = data.TargetPosition;
			_targetGroupId = data.TargetGroupId;
			// The group is resolved by id on each sync, which moves the task link from the old
			// group to the one the data names.
			AssignGroup(_groupManager.GetValue(data.GroupId));
		}

		private void AssignGroup(UnitGroup group)
		{
			// The old group's link is cleared only if it still points at this task, so a newer
			// task already set on that group is not wiped.
			if (_group != null && _group.Task == this)
			{
				_group.ResetTaskReference(null);
			}
			_group = group;
			if (_group != null)
			{
				_group.ResetTaskReference(this);
			}
		}
	}

	public sealed class UnitRoute : UnitTask
	{
		private TileId[] _path;
		public TileId[] Path { get { return _path; } }
		public int Count { get { return _path.Length; } }
		public UnitRouteWaypoint this[int index] { get { return _waypoints[index]; } }
		private UnitRouteWaypoint[] _waypoints;

		public UnitGroup Owner { get { return Group; } }

		private UnitRouteStopReasonId _stopReason = UnitRouteStopReasonId.None;
		public UnitRouteStopReasonId StopReason { get { return _stopReason; } }

		// The task's position is where the group is on the path; off the path it counts as the start.
		public int CurrentWaypointIndex { get { return Math.Max(0, Array.IndexOf(_path, Position)); } }
		public TileId CurrentTile { get { return _path.Length > 0 ? _path[CurrentWaypointIndex] : Position; } }
		/// <summary>
		/// At the last tile the next tile is that tile again; an empty path falls back to the
		/// task's position.
		/// </summary>
		public TileId NextTile { get { return _path.Length > 0 ? _path[Math.Min(CurrentWaypointIndex + 1, _path.Length - 1)] : Position; } }
		public TileId[] PathLeft { get { return _path.Skip(CurrentWaypointIndex).ToArray(); } }
		public TileId StartTile { get { return _path.Length > 0 ? _path[0] : InitialPosition; } }
		public TileId EndTile { get { return _path.Length > 0 ? _path[_path.Length - 1] : TargetPosition; } }

		public override UnitTaskTypeId Type { get { return UnitTaskTypeId.Move; } }

		internal UnitRoute(UnitGroupManager groupManager, UnitGroup group, TileId[] path)
			: base(groupManager, group, null, path.Length > 0 ? path[path.Length - 1] : group.Position)
		{
			SetPath(path);
		}

		// A route of no group: the path shown before the group is sent along it.
		public UnitRoute(TileId[] path)
			: base(path.Length > 0 ? path[0] : TileId.Invalid, path.Length > 0 ? path[path.Length - 1] : TileId.Invalid)
		{
			SetPath(path);
		}

		private void SetPath(TileId[] path)
		{
			_path = path;
			// These waypoints carry positions only, and their times stay zero; only SyncRoute
			// fills waypoints with server values.
			_waypoints = Array.ConvertAll(path, position => new UnitRouteWaypoint { Position = position });
		}

		internal UnitRoute(UnitGroupManager groupManager, UnitRouteData data, long timestamp)
			: base(groupManager, data, timestamp)
		{
			SyncRoute(data);
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			SyncRoute(data as UnitRouteData);
		}

		private void SyncRoute(UnitRouteData data)
		{
			_stopReason = data.StopReason;
			// A null route gives an empty path, so Count is 0 and the tile properties use their
			// fallbacks.
			var route = data.Route ?? new UnitRouteWaypoint[0];
			_waypoints = route;
			_path = new TileId[route.Length];
			for (int i = 0; i < route.Length; ++i)
			{
				_path[i] = route[i].Position;
			}
		}
	}

	public sealed class UnitNpcRoute : UnitTask
	{
		public override UnitTaskTypeId Type { get { return UnitTaskTypeId.Move; } }

		internal UnitNpcRoute(UnitGroupManager groupManager, UnitNpcRouteData data, long timestamp)
			: base(groupManager, data, timestamp)
		{
		}
	}

	public sealed class UnitMoveInstantly : UnitTask
	{
		public TileId TargetTile { get { return TargetPosition; } }

		public override UnitTaskTypeId Type { get { return UnitTaskTypeId.Move; } }

		internal UnitMoveInstantly(UnitGroupManager groupManager, UnitGroup group, TileId targetTile)
			: base(groupManager, group, null, targetTile)
		{
		}
	}

	public sealed class UnitMerge : UnitTask
	{
		public override UnitTaskTypeId Type { get { return UnitTaskTypeId.Merge; } }

		internal UnitMerge(UnitGroupManager groupManager, UnitGroup group, UnitGroup targetGroup)
			: base(groupManager, group, targetGroup, targetGroup.Position)
		{
		}

		internal UnitMerge(UnitGroupManager groupManager, UnitMergeData data, long timestamp)
			: base(groupManager, data, timestamp)
		{
		}
	}

	public sealed class UnitCapture : UnitTask
	{
		public override UnitTaskTypeId Type { get { return UnitTaskTypeId.CaptureTile; } }

		internal UnitCapture(UnitGroupManager groupManager, UnitGroup group)
			: base(groupManager, group, null, group.Position)
		{
		}

		internal UnitCapture(UnitGroupManager groupManager, UnitCaptureData data, long timestamp)
			: base(groupManager, data, timestamp)
		{
		}
	}

	public sealed class UnitBattle : UnitTask
	{
		private bool _isManual;
		public bool IsManual { get { return _isManual; } }

		private UnitBattleData _data;
		/// <summary>
		/// Before server data arrives, a client-started battle reports its group's owner as the
		/// user, and the other fields read zero, default or null.
		/// </summary>
		public int UserId { get { return _data != null ? _data.UserId : (Group != null ? Group.UserId : 0); } }
		public int TargetUserId { get { return _data != null ? _data.TargetUserId : 0; } }
		public int PreparationTime { get { return _data != null ? _data.PreparationTime : 0; } }
		public BattleState State { get { return _data != null ? _data.State : default(BattleState); } }
		public BattleResult Result { get { return _data != null ? _data.Result : null; } }
		/// <summary>
		/// e.g. a preparation time of 30 counts as ended once ElapsedTime reaches 30, and it stays
		/// false while the task is not initialized.
		/// </summary>
		public bool PreparationEnded { get { return IsInitialized && ElapsedTime >= PreparationTime; } }
		public BattleResultStatusId ResultStatus { get { return Result != null ? Result.Status : BattleResultStatusId.Unknown; } }
		public TileId AttackerPosition { get { return InitialPosition; } }
		public TileId DefenderPosition { get { return TargetPosition; } }
		public int UnitCount { get { return GetUnitCount(State.ArmyState); } }
		public int TargetUnitCount { get { return GetUnitCount(State.TargetArmyState); } }

		public int GetAttackerUserId()
		{
			return UserId;
		}

		public override UnitTaskTypeId Type { get { return UnitTaskTypeId.Attack; } }

		internal UnitBattle(UnitGroupManager groupManager, UnitGroup group, UnitGroup targetGroup, bool manual)
			: base(groupManager, group, targetGroup, targetGroup.Position)
		{
			_isManual = manual;
		}

		internal UnitBattle(UnitGroupManager groupManager, UnitGroup group, TileId targetPosition, bool manual)
			: base(groupManager, group, null, targetPosition)
		{
			_isManual = manual;
		}

		internal UnitBattle(UnitGroupManager groupManager, UnitBattleData data, long timestamp)
			: base(groupManager, data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			base.SyncState(data);
			// This is replaced on every sync; non-battle data gives null, and the getters then
			// fall back.
			_data = data as UnitBattleData;
		}

		private static int GetUnitCount(BattleArmyState army)
		{
			// Unit and hero entries are summed, with a null army or array counting as empty; e.g.
			// Units [3, 2] and Heroes [1] give 6.
			return army == null ? 0 : (army.Units ?? new int[0]).Sum() + (army.Heroes ?? new int[0]).Sum();
		}
	}
}
