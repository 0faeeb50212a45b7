/*
 * Unit records arrive as UnitInfoData and become UnitInfo objects through the collection's
 * CreateObject, which syncs each new unit from its data and timestamp. The Select overloads start
 * from the base per-tile selection and filter it by task, type or status. They all build their
 * result in one scratch list, which each call clears and reuses. Before a unit's position changes,
 * the unit calls back into its collection.
 */
using Core = Garrolor.Game;
using System.Collections.Generic;

namespace Garrolor.Game
{
	[System.Serializable]
	[Remote(typeof(UnitInfo))]
	public sealed class UnitInfoData : UnitBaseData
	{
		public UnitTypeId Type { get; set; }
	}

	public sealed partial class UnitInfoCollection
	{
		/// <summary>
		/// Every Select overload shares this list. ToArray copies it, so a returned array stays
		/// intact when the next call clears the list.
		/// </summary>
		List<UnitInfo> _unitListTmp = new List<UnitInfo>(128);

		public UnitInfo[] Select(TileId tileId, UnitTaskTypeId taskType)
		{
			_unitListTmp.Clear();
			foreach (UnitInfo unitInfo in Select(tileId))
			{
				// IsTaskAssigned is tested first, so Task is read only for units that have a task.
				if (unitInfo.IsTaskAssigned && unitInfo.Task.Type == taskType)
					_unitListTmp.Add(unitInfo);
			}

			return _unitListTmp.ToArray();
		}

		public UnitInfo[] Select(TileId tileId, UnitTypeId unitType, UnitTaskTypeId taskType)
		{
			_unitListTmp.Clear();
			foreach (UnitInfo unitInfo in Select(tileId))
			{
				if (unitInfo.Type == unitType && unitInfo.IsTaskAssigned && unitInfo.Task.Type == taskType)
					_unitListTmp.Add(unitInfo);
			}

			return _unitListTmp.ToArray();
		}

		public UnitInfo[] Select(TileId tileId, UnitTypeId unitType, UnitStatusId status)
		{
			_unitListTmp.Clear();
			foreach (UnitInfo unitInfo in Select(tileId))
			{
				if (unitInfo.Type == unitType && unitInfo.Status == status)
					_unitListTmp.Add(unitInfo);
			}

			return _unitListTmp.ToArray();
		}

		/// <summary>
		/// The result has one entry per element of unitsId, in the same order, with duplicates
		/// kept.
		/// </summary>
		public UnitInfo[] Select(TileId tileId, int[] unitsId)
		{
			Select(tileId);

			_unitListTmp.Clear();
			for (int i = 0; i < unitsId.Length; ++i)
				_unitListTmp.Add(this[unitsId[i]]);

			return _unitListTmp.ToArray();
		}

		public UnitInfo[] Select(TileId tileId, UnitStatusId status)
		{
			_unitListTmp.Clear();
			foreach (UnitInfo unitInfo in Select(tileId))
			{
				if (unitInfo.Status == status)
					_unitListTmp.Add(unitInfo);
			}

			return _unitListTmp.ToArray();
		}

		public UnitInfo[] SelectGarrisonUnits(TileId tileId)
		{
			return Select(tileId, UnitStatusId.InGarrison);
		}

		public UnitInfo[] SelectIdleUnits(TileId tileId)
		{
			return Select(tileId, UnitStatusId.Idle);
		}
	}

	public sealed partial class UnitInfoCollection : UnitCollection<UnitInfo, UnitInfoData>
	{
		readonly UnitManager _unitManager;

		internal UnitInfoCollection(UnitManager unitManager)
		{
			_unitManager = unitManager;
		}

		protected override UnitInfo CreateObject(UnitInfoData data, long timestamp)
		{
			// The new unit shares the manager's group manager and is synced from data before the
			// collection receives it.
			UnitInfo unitInfo = new UnitInfo(this, _unitManager.Groups);
			unitInfo.Sync(data, timestamp);

			return unitInfo;
		}

		protected override void Dispose(bool disposing)
		{
			// Drops the list's references to units before base disposal.
			_unitListTmp.Clear();

			base.Dispose(disposing);
		}
	}

	public sealed class UnitInfo : UnitBase
	{
		readonly UnitInfoCollection _unitCollection;

		UnitTypeId _type;
		public UnitTypeId Type { get { return _type; } }
		/// <summary>
		/// Warrior, Spy and Cavalry count as melee; every other type does not.
		/// </summary>
		public bool IsMelee { get { return _type == UnitTypeId.Warrior || _type == UnitTypeId.Spy || _type == UnitTypeId.Cavalry; } }

		internal UnitInfo(UnitInfoCollection unitCollection, UnitGroupManager groupManager)
			: base(groupManager)
		{
			_unitCollection = unitCollection;
		}

		internal override void SetPosition(TileId newPosition)
		{
			// This runs before base.SetPosition, so the collection is told while Position still
			// holds the old tile.
			_unitCollection.OnUnitPositionWillChange(this, newPosition);
			base.SetPosition(newPosition);
		}

		protected override void SyncState(Core.IRemoteObjectProxy data)
		{
			UnitInfoData unitInfoData = data as UnitInfoData;

			// The type-specific field is copied before the shared unit fields are synced.
			SyncData(unitInfoData);
			SyncUnitData(unitInfoData);
		}

		public override string ToString()
		{
			// Doubled braces print literal braces, e.g. {Id=5, Type=Warrior, ...}.
			return string.Format("{{Id={0}, Type={1}, UserId={2}, Position={3}, Status={4}, GroupId={5}}}", Id, _type, UserId, Position, Status, GroupId);
		}

		void SyncData(UnitInfoData data)
		{
			_type = data.Type;
		}
	}
}
