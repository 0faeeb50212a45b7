/*
 * Represents a group of units on a tile, with at most one hero, that runs one UnitTask at a time.
 * Each Begin method creates a task only when none is assigned, plus any method-specific checks,
 * and locks the group; the matching End method unlocks it, and cancels the task when the step
 * failed. Data syncs set units, status, owner, position and level in that order. Status, owner and
 * position are pushed down to the hero, and position changes are first reported to the group
 * manager so its tile index moves the group.
 */
using PrineFen.Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using TileId = PrineFen.Foundation.ImmutablePoint2<int>;

namespace Garrolor.Game
{
	public class UnitGroup : TaskOwner<UnitTask>, IUnit
	{
		private readonly UnitGroupManager _groupManager;

		private int _userId;
		public int UserId { get { return _userId; } }

		private TileId _position;
		public TileId Position { get { return _position; } }

		private UnitStatusId _status;
		public UnitStatusId Status { get { return _status; } }

		private UnitArray _units;
		public IEnumerable<UnitTypeId> UnitTypes { get { return _units.Types; } }

		private HeroInfo _hero;
		public HeroInfo Hero { get { return _hero; } }
		/// <summary>
		/// Allocates a new array on each read: empty without a hero, otherwise one element.
		/// </summary>
		public int[] HeroIds { get { return _hero == null ? new int[0] : new int[] { _hero.Id }; } }

		public bool IsEmpty { get { return _units.Count == 0 && _hero == null; } }
		/// <summary>
		/// Counts the hero as one, e.g. five units plus a hero give 6.
		/// </summary>
		public int Count { get { return _units.Count + (_hero == null ? 0 : 1); } }
		public int GetUnitCount(UnitTypeId unitType) { return _units[unitType]; }

		public bool IsInBattle { get { return IsTaskAssigned && Task.Type == UnitTaskTypeId.Attack; } }
		/// <summary>
		/// The owner id -1 marks a bandit group.
		/// </summary>
		public bool IsBandits { get { return _userId == -1; } }

		public bool IsIdle { get { return _status == UnitStatusId.Idle; } }
		public bool IsInGarrison { get { return _status == UnitStatusId.InGarrison; } }

		private int _level;
		public int Level { get { return _level; } }

		internal UnitGroup(UnitGroupManager groupManager, UnitGroupData data, long timestamp)
			: base(data, timestamp)
		{
			// Must be assigned before SyncData, because SetPosition reports to the manager.
			_groupManager = groupManager;
			SyncData(data);
		}

		public bool ContainsUnit(UnitTypeId unitType)
		{
			return _units.Contains(unitType);
		}

		/// <summary>
		/// Only heroes are handled; any other UnitBase is ignored.
		/// </summary>
		internal void AddUnitInternal(UnitBase unit)
		{
			if (unit is HeroInfo)
			{
				AddHeroInternal(unit as HeroInfo);
			}
		}

		internal void RemoveUnitInternal(UnitBase unit)
		{
			if (unit is HeroInfo)
			{
				// Clears the hero when the removed unit is the current hero or no hero is set,
				// then resets that unit to owner 0 and Idle status.
				if (_hero == null || _hero.Id == unit.Id)
				{
					_hero = null;
					unit.SetUserId(0);
					unit.SetStatus(UnitStatusId.Idle);
				}
			}
		}

		#region Tasks

		public UnitRoute BeginRoute(TileId[] path)
		{
			if (!IsTaskAssigned)
			{
				var task = new UnitRoute(_groupManager, this, path);
				SetLocked(true);
				return task;
			}
			return null;
		}

		public bool EndRoute(bool success)
		{
			return EndTask<UnitRoute>(success);
		}

		public UnitMoveInstantly BeginMoveImmediately(TileId path)
		{
			if (!IsTaskAssigned)
			{
				var task = new UnitMoveInstantly(_groupManager, this, path);
				SetLocked(true);
				return task;
			}
			return null;
		}

		public bool EndMoveImmediately(bool success)
		{
			EndTask<UnitMoveInstantly>(false);
			return success;
		}

		/// <summary>
		/// Requires both groups to be free of tasks and to have the same owner.
		/// </summary>
		public UnitMerge BeginMerge(UnitGroup other)
		{
			if (!IsTaskAssigned && !other.IsTaskAssigned && _userId == other._userId)
			{
				var task = new UnitMerge(_groupManager, this, other);
				SetLocked(true);
				return task;
			}
			return null;
		}

		public bool EndMerge(bool success)
		{
			return EndTask<UnitMerge>(success);
		}

		/// <summary>
		/// A capture needs a hero in the group.
		/// </summary>
		public UnitCapture BeginCapture()
		{
			if (!IsTaskAssigned && _hero != null)
			{
				var task = new UnitCapture(_groupManager, this);
				SetLocked(true);
				return task;
			}
			return null;
		}

		public bool EndCapture(bool success)
		{
			return EndTask<UnitCapture>(success);
		}

		public UnitBattle BeginBattle(UnitGroup targetGroup, bool manual)
		{
			// Requires different owners and a target that is not already running an Attack task.
			if (!IsTaskAssigned && _userId != targetGroup._userId && !targetGroup.IsInBattle)
			{
				var task = new UnitBattle(_groupManager, this, targetGroup, manual);
				SetLocked(true);
				return task;
			}
			return null;
		}

		public UnitBattle BeginBattle(TileId targetPosition, bool manual)
		{
			if (!IsTaskAssigned)
			{
				var task = new UnitBattle(_groupManager, this, targetPosition, manual);
				SetLocked(true);
				return task;
			}
			return null;
		}

		public bool EndBattle(bool success)
		{
			return EndTask<UnitBattle>(success);
		}

		/// <summary>
		/// Locks only when a task exists; EndStop then unlocks and, on success, drops the task
		/// reference.
		/// </summary>
		public bool BeginStop()
		{
			if (IsTaskAssigned)
			{
				SetLocked(true);
				return true;
			}
			return false;
		}

		public bool EndStop(bool success)
		{
			if (success)
			{
				ResetTaskReference(null);
			}
			SetLocked(false);
			return success;
		}

		#endregion

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncData(data as UnitGroupData);
		}

		/// <summary>
		/// On failure the current task is cancelled before the lock is released.
		/// </summary>
		private bool EndTask<T>(bool success) where T : UnitTask
		{
			if (!success)
			{
				CancelTask();
			}
			SetLocked(false);
			return success;
		}

		private void SyncData(UnitGroupData data)
		{
			SyncUnits(data);
			SetStatus(data.Status);
			SetUserId(data.UserId);
			SetPosition(data.Position);
			SetLevel(data.Level);
		}

		private void SyncUnits(UnitGroupData data)
		{
			_units = data.Units;
		}

		/// <summary>
		/// The manager is notified while _position still holds the old value, which its tile index
		/// needs in order to find the old bucket.
		/// </summary>
		private void SetPosition(TileId position)
		{
			if (position != _position)
			{
				_groupManager.OnUnitPositionWillChange(this, position);
				if (_hero != null)
				{
					_hero.SetPosition(position);
				}
				_position = position;
			}
		}

		private void SetUserId(int userId)
		{
			if (_userId != userId)
			{
				if (_hero != null)
				{
					_hero.SetUserId(userId);
				}
				_userId = userId;
			}
		}

		private void SetStatus(UnitStatusId status)
		{
			if (_status != status)
			{
				if (_hero != null)
				{
					_hero.SetStatus(status);
				}
				_status = status;
			}
		}

		private void SetLevel(int level)
		{
			// Clamps to at least 1, e.g. a synced level of 0 or -2 becomes 1.
			_level = Math.Max(1, level);
		}

		/// <summary>
		/// The hero adopts the group's position, owner and status before it is linked, then the
		/// manager is told that the group changed.
		/// </summary>
		private void AddHeroInternal(HeroInfo hero)
		{
			hero.SetPosition(_position);
			hero.SetUserId(_userId);
			hero.SetStatus(_status);
			_hero = hero;
			_groupManager.OnGroupChanged(this);
		}

		protected override void Dispose(bool disposing)
		{
			// Breaks the hero's link back to this group so it does not keep pointing at a disposed
			// group.
			_hero?.ResetGroupRererence();
			_hero = null;
			base.Dispose(disposing);
		}
	}
}
