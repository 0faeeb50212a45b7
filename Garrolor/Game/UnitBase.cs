/*
 * Defines the unit interfaces and a base for units that belong to a group by id. The group is
 * looked up through the shared group manager on each access. When synced data names a new group
 * id, the unit leaves its old group and joins the new one. Position, owner and status change only
 * through internal setters.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
	public interface IUnit
	{
		int Id { get; }
		int UserId { get; }
		TileId Position { get; }
	}

	public interface IUnitCollection<T>
	{
		ReadOnlyList<T> Select(TileId position);
		ReadOnlyList<T> Select(int userId);
	}

	// A single unit or hero; it stands where its group stands.
	public abstract class UnitBase : TaskOwner<UnitTask>, IUnit
	{
		private readonly UnitGroupManager _groupManager;

		private int _groupId;
		public int GroupId { get { return _groupId; } }
		public UnitGroup Group { get { return _groupManager.GetValue(_groupId); } }

		private int _userId;
		public int UserId { get { return _userId; } }

		private TileId _position;
		public TileId Position { get { return _position; } }

		private UnitStatusId _status;
		public UnitStatusId Status { get { return _status; } }

		protected UnitBase(UnitGroupManager groupManager)
		{
			_groupManager = groupManager;
		}

		protected UnitBase(UnitGroupManager groupManager, UnitBaseData data, long timestamp)
			: base(data, timestamp)
		{
			_groupManager = groupManager;
		}

		internal virtual void SetPosition(TileId position)
		{
			_position = position;
		}

		internal void SetUserId(int userId)
		{
			_userId = userId;
		}

		internal void SetStatus(UnitStatusId status)
		{
			_status = status;
		}

		internal void ResetGroupRererence()
		{
			_groupId = 0;
		}

		protected void SyncUnitData(UnitBaseData data)
		{
			if (data.GroupId != _groupId)
			{
				// Removal must run under the old id before it is overwritten, or the old group
				// would keep a stale member; the null-conditional calls cover a lookup that gives
				// null.
				Group?.RemoveUnitInternal(this);
				_groupId = data.GroupId;
				Group?.AddUnitInternal(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The unit leaves its group before base disposal, so the group holds no disposed
			// member.
			Group?.RemoveUnitInternal(this);
			base.Dispose(disposing);
		}
	}
}
