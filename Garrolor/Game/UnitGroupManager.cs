/*
 * Manages unit groups through the tile-indexed unit collection and creates each group with a
 * reference back to this manager. UnitGroup calls back into it when a group's position is about to
 * change or its hero changes.
 */
using PrineFen.Foundation;
using TileId = PrineFen.Foundation.ImmutablePoint2<int>;

namespace Garrolor.Game
{
	public sealed class UnitGroupManager : UnitCollection<UnitGroup, UnitGroupData>
	{
		private readonly UnitManager _unitManager;

		internal UnitGroupManager(UnitManager unitManager)
		{
			_unitManager = unitManager;
		}

		/// <summary>
		/// With several groups on a tile, returns the first non-garrisoned group that has a task,
		/// otherwise the last non-garrisoned one, otherwise null. E.g. garrisoned A, idle B and
		/// idle C give C. A single group is returned even if it is garrisoned.
		/// </summary>
		public UnitGroup SelectOne(TileId position)
		{
			var groups = Select(position);
			int count = groups.Count;
			if (count == 0)
			{
				return null;
			}
			else if (count == 1)
			{
				return groups[0];
			}

			UnitGroup ret = null;
			foreach (var group in groups)
			{
				if (group.Status != UnitStatusId.InGarrison)
				{
					ret = group;
					if (group.IsTaskAssigned)
					{
						return group;
					}
				}
			}
			return ret;
		}

		internal void OnGroupChanged(UnitGroup group)
		{
			OnObjectChanged(group);
		}

		protected override UnitGroup CreateObject(UnitGroupData data, long timestamp)
		{
			return new UnitGroup(this, data, timestamp);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
