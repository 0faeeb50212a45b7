/*
 * Identifies one unit inside a group for use as a key: either the group's hero of a given type, or
 * the unit at an index among units of one type. Equality compares every field.
 */
using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// One unit of a group: its hero, or the index-th unit of a unit type.
	public struct UnitRemoteId : IEquatable<UnitRemoteId>
	{
		public static readonly IEqualityComparer<UnitRemoteId> EqualityComparer = EqualityComparer<UnitRemoteId>.Default;

		private readonly UnitGroup _group;
		private readonly bool _isUnit;
		private readonly UnitTypeId _unitType;
		private readonly HeroTypeId _heroType;
		private readonly int _index;

		public UnitGroup Group { get { return _group; } }
		public bool IsUnit { get { return _isUnit; } }
		public UnitTypeId UnitType { get { return _unitType; } }
		public HeroTypeId HeroType { get { return _heroType; } }

		public UnitRemoteId(UnitGroup group, HeroTypeId heroType)
		{
			_group = group;
			_isUnit = false;
			_unitType = default(UnitTypeId);
			_heroType = heroType;
			_index = 0;
		}

		public UnitRemoteId(UnitGroup group, UnitTypeId unitType, int index)
		{
			_group = group;
			_isUnit = true;
			_unitType = unitType;
			_heroType = default(HeroTypeId);
			_index = index;
		}

		public bool Equals(UnitRemoteId other)
		{
			return _group == other._group && _isUnit == other._isUnit && _unitType == other._unitType
				&& _heroType == other._heroType && _index == other._index;
		}

		public override bool Equals(object obj)
		{
			return obj is UnitRemoteId && Equals((UnitRemoteId)obj);
		}

		public override int GetHashCode()
		{
			int hash = _group != null ? _group.Id : 0;
			// e.g. group id 5, unit type 2 and index 3 give (5*31 + 2)*31 + 3 = 4870; a hero of
			// type 2 in that group adds 1002 instead, and its index stays 0.
			hash = hash * 31 + (_isUnit ? (int)_unitType : 1000 + (int)_heroType);
			return hash * 31 + _index;
		}
	}
}
