/*
 * An immutable pair of unit type and count, whose Equals compares both fields; the count defaults
 * to 0.
 */
using System;
using System.Linq;

namespace Garrolor.Game
{
	public struct UnitTypeCountPair : IEquatable<UnitTypeCountPair>
	{
		public int Count { get; }
		public UnitTypeId Type { get; }

		public UnitTypeCountPair(UnitTypeId unitType, int count = 0)
		{
			Count = count;
			Type = unitType;
		}

		public bool Equals(UnitTypeCountPair other)
		{
			return (Count == other.Count) && (Type == other.Type);
		}
	}
}
