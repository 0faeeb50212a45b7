/*
 * Holds unit counts per type as pairs, keeping only positive counts. The constructor filters the
 * pairs, and every query walks them through the enumerator. Subtraction builds raw differences and
 * passes them back through the constructor, so types that reach zero or below vanish.
 */
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// Unit counts by type.
	public struct UnitArray : IEnumerable<UnitTypeCountPair>
	{
		private readonly UnitTypeCountPair[] _pairs;

		public UnitArray(UnitTypeCountPair[] pairs)
		{
			// Pairs with a count of zero or less are dropped, so a null or all-empty input gives
			// an empty array.
			var list = new List<UnitTypeCountPair>();
			if (pairs != null)
			{
				foreach (var pair in pairs)
				{
					if (pair.Count > 0)
					{
						list.Add(pair);
					}
				}
			}
			_pairs = list.ToArray();
		}

		// The number of units of all types.
		public int Count
		{
			get
			{
				int count = 0;
				foreach (var pair in this)
				{
					count += pair.Count;
				}
				return count;
			}
		}

		public int this[UnitTypeId type]
		{
			get
			{
				// The first match wins, and duplicate types are not merged, so a later pair of the
				// same type is missed here but still summed by Count.
				foreach (var pair in this)
				{
					if (pair.Type == type)
					{
						return pair.Count;
					}
				}
				return 0;
			}
		}

		public IEnumerable<UnitTypeId> Types
		{
			get
			{
				foreach (var pair in this)
				{
					yield return pair.Type;
				}
			}
		}

		public bool Contains(UnitTypeId type)
		{
			return this[type] > 0;
		}

		// The units of a that b does not hold, type by type.
		public static UnitArray operator -(UnitArray a, UnitArray b)
		{
			var pairs = new List<UnitTypeCountPair>();
			foreach (var pair in a)
			{
				// e.g. a holding 5 of a type and b holding 7 gives −2, which the constructor
				// drops; types found only in b are never visited.
				pairs.Add(new UnitTypeCountPair(pair.Type, pair.Count - b[pair.Type]));
			}
			return new UnitArray(pairs.ToArray());
		}

		public IEnumerator<UnitTypeCountPair> GetEnumerator()
		{
			// _pairs is null for default(UnitArray) because a struct's default skips the
			// constructor, and an empty sequence is used then.
			return ((IEnumerable<UnitTypeCountPair>)(_pairs ?? new UnitTypeCountPair[0])).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
