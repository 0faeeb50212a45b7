// The garrison screens name the same union CombatUnitId.
global using CombatUnitId = Garrolor.Game.UnitHeroTypeIdUnion;

using System.Collections.Generic;

namespace Garrolor.Game
{
	// A unit type or a hero type; setting one of them makes it that kind.
	// The default value is the undefined unit type (an empty garrison cell).
	public struct UnitHeroTypeIdUnion
	{
		// Heroes first, then units, each by type.
		private sealed class TypeComparer : IComparer<UnitHeroTypeIdUnion>
		{
			/// <summary>
			/// Heroes sort before units. Within the same kind, entries sort by numeric type value.
			/// </summary>
			public int Compare(UnitHeroTypeIdUnion x, UnitHeroTypeIdUnion y)
			{
				if (x._isHeroType != y._isHeroType)
					return x._isHeroType ? -1 : 1;
				return x._typeId.CompareTo(y._typeId);
			}
		}

		private static readonly IComparer<UnitHeroTypeIdUnion> _comparer = new TypeComparer();

		private bool _isHeroType;
		private int _typeId;

		public UnitHeroTypeIdUnion(UnitTypeId unitType)
		{
			_isHeroType = false;
			_typeId = (int)unitType;
		}

		public UnitHeroTypeIdUnion(HeroTypeId heroType)
		{
			_isHeroType = true;
			_typeId = (int)heroType;
		}

		public static IComparer<UnitHeroTypeIdUnion> Comparer { get { return _comparer; } }

		public bool IsHeroType { get { return _isHeroType; } }

		public bool IsHero { get { return _isHeroType; } }

		/// <summary>
		/// Only a unit can be undefined. A hero with type value 0 is not.
		/// </summary>
		public bool IsUndefined { get { return !_isHeroType && (UnitTypeId)_typeId == UnitTypeId.Undefined; } }

		public UnitTypeId UnitType
		{
			// Reading the other kind's type gives its default instead of reinterpreting the stored
			// value.
			get { return _isHeroType ? default(UnitTypeId) : (UnitTypeId)_typeId; }
			set
			{
				// Each setter also switches the kind.
				_isHeroType = false;
				_typeId = (int)value;
			}
		}

		public HeroTypeId HeroType
		{
			get { return _isHeroType ? (HeroTypeId)_typeId : default(HeroTypeId); }
			set
			{
				_isHeroType = true;
				_typeId = (int)value;
			}
		}

		public UnitTypeId UnitTypeId { get { return UnitType; } }

		public HeroTypeId HeroTypeId { get { return HeroType; } }
	}
}
