/*
 * A key that tells apart groups of one unit or hero type within one army of a battle. It works in
 * dictionaries and sets through value equality and the shared default comparer.
 */
using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// A group of one unit or hero type in one army of an auto battle.
	public struct UnitBattleGroupId : IEquatable<UnitBattleGroupId>
	{
		public static readonly IEqualityComparer<UnitBattleGroupId> EqualityComparer = EqualityComparer<UnitBattleGroupId>.Default;

		private readonly int _id;
		private readonly bool _isAttacker;
		private readonly bool _isHeroType;
		private readonly UnitHeroTypeIdUnion _type;

		public UnitBattleGroupId(int id, bool isAttacker, bool isHeroType, UnitHeroTypeIdUnion type)
		{
			_id = id;
			_isAttacker = isAttacker;
			_isHeroType = isHeroType;
			_type = type;
		}

		public bool Equals(UnitBattleGroupId other)
		{
			// Both type fields of the union are compared, and one of them reads as its default for
			// the other kind.
			return _id == other._id && _isAttacker == other._isAttacker && _isHeroType == other._isHeroType
				&& _type.UnitType == other._type.UnitType && _type.HeroType == other._type.HeroType;
		}

		public override bool Equals(object obj)
		{
			return obj is UnitBattleGroupId && Equals((UnitBattleGroupId)obj);
		}

		public override int GetHashCode()
		{
			// Hero types are offset by 1000 so they differ from unit types of the same number;
			// e.g. id 2, attacker, hero type 3 gives ((62 + 1003) << 2) | 2 | 1 = 4263.
			int type = _type.IsHeroType ? 1000 + (int)_type.HeroType : (int)_type.UnitType;
			return ((_id * 31 + type) << 2) | (_isAttacker ? 2 : 0) | (_isHeroType ? 1 : 0);
		}

		public static bool operator ==(UnitBattleGroupId a, UnitBattleGroupId b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(UnitBattleGroupId a, UnitBattleGroupId b)
		{
			return !a.Equals(b);
		}
	}
}
