using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// Amounts of resources by type; only the types with a non-zero amount are listed (this[int]).
	public struct ResourceArray
	{
		/// <summary>
		/// Null only for default(ResourceArray), which counts as empty.
		/// </summary>
		private readonly ResourceValue[] _values;

		public ResourceArray(params ResourceValue[] values)
		{
			// Sorted by type with duplicates summed; for example, Hexanite 3 and Hexanite -3 sum
			// to 0 and are dropped.
			var amounts = new SortedDictionary<ResourceTypeId, int>();
			if (values != null)
			{
				foreach (var value in values)
				{
					int amount;
					amounts.TryGetValue(value.Type, out amount);
					amounts[value.Type] = amount + value.Value;
				}
			}
			var list = new List<ResourceValue>(amounts.Count);
			foreach (var pair in amounts)
			{
				if (pair.Value != 0)
				{
					list.Add(new ResourceValue(pair.Key, pair.Value));
				}
			}
			_values = list.ToArray();
		}

		public int Count { get { return _values == null ? 0 : _values.Length; } }
		public bool IsEmpty { get { return Count == 0; } }
		/// <summary>
		/// By position in type order, not by type.
		/// </summary>
		public ResourceValue this[int index] { get { return _values[index]; } }

		public int this[ResourceTypeId type]
		{
			get
			{
				// Types with a zero amount are not stored, so a missing type reads as 0.
				for (int i = 0; i < Count; ++i)
				{
					if (_values[i].Type == type)
					{
						return _values[i].Value;
					}
				}
				return 0;
			}
		}

		// The hexanite amount, the resource that boosts tasks.
		public int Boosters { get { return this[ResourceTypeId.Hexanite]; } }

		// The amount of the resources that take storage room.
		internal int SumOfStorageResources
		{
			get
			{
				int sum = 0;
				for (int i = 0; i < Count; ++i)
				{
					if (IsStorageResource(_values[i].Type))
					{
						sum += _values[i].Value;
					}
				}
				return sum;
			}
		}

		// The part of the resources that fits in the storage room given: the resources that take room
		// fill it in type order, the others always fit.
		public ResourceArray CalculateResourcesExcess(int capacity)
		{
			// Negative capacity counts as no room. For example, room 10 and storage amounts 6 then
			// 7 give 6 and 4; a negative storage amount becomes 0.
			int room = Math.Max(0, capacity);
			var values = new ResourceValue[Count];
			for (int i = 0; i < values.Length; ++i)
			{
				int amount = _values[i].Value;
				if (IsStorageResource(_values[i].Type))
				{
					amount = Math.Max(0, Math.Min(amount, room));
					room -= amount;
				}
				values[i] = new ResourceValue(_values[i].Type, amount);
			}
			return new ResourceArray(values);
		}

		// True when there is at least as much of every resource as the other holds.
		public bool IsGreater(ResourceArray other)
		{
			// An empty other always gives true; types the other lacks are not checked.
			for (int i = 0; i < other.Count; ++i)
			{
				if (this[other._values[i].Type] < other._values[i].Value)
				{
					return false;
				}
			}
			return true;
		}

		public static ResourceArray operator +(ResourceArray a, ResourceArray b)
		{
			var values = new List<ResourceValue>(a.Count + b.Count);
			for (int i = 0; i < a.Count; ++i)
			{
				values.Add(a[i]);
			}
			for (int i = 0; i < b.Count; ++i)
			{
				values.Add(b[i]);
			}
			return new ResourceArray(values.ToArray());
		}

		public static ResourceArray operator -(ResourceArray a, ResourceArray b)
		{
			// The amounts of b are negated and added, so results can be negative.
			return a + b * -1;
		}

		public static ResourceArray operator *(ResourceArray a, float multiplier)
		{
			var values = new ResourceValue[a.Count];
			for (int i = 0; i < values.Length; ++i)
			{
				// Rounded half away from zero: 5 × 0.5 gives 3, and -5 × 0.5 gives -3.
				values[i] = new ResourceValue(a[i].Type, (int)Math.Round(a[i].Value * multiplier, MidpointRounding.AwayFromZero));
			}
			return new ResourceArray(values);
		}

		public static ResourceArray operator *(ResourceArray a, int multiplier)
		{
			var values = new ResourceValue[a.Count];
			for (int i = 0; i < values.Length; ++i)
			{
				values[i] = new ResourceValue(a[i].Type, a[i].Value * multiplier);
			}
			return new ResourceArray(values);
		}

		// The lists are kept sorted by type without zero amounts, so equal arrays list the same values in order.
		public static bool operator ==(ResourceArray a, ResourceArray b)
		{
			if (a.Count != b.Count)
			{
				return false;
			}
			for (int i = 0; i < a.Count; ++i)
			{
				if (a[i].Type != b[i].Type || a[i].Value != b[i].Value)
				{
					return false;
				}
			}
			return true;
		}

		public static bool operator !=(ResourceArray a, ResourceArray b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is ResourceArray && this == (ResourceArray)obj;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			for (int i = 0; i < Count; ++i)
			{
				// Folds in each type and amount in list order, so equal arrays give equal hashes.
				hash = hash * 31 + ((int)_values[i].Type << 20 ^ _values[i].Value);
			}
			return hash;
		}

		// As GameRules.IsStorageResource.
		private static bool IsStorageResource(ResourceTypeId type)
		{
			return type != ResourceTypeId.Hexanite && type != ResourceTypeId.Physical;
		}

		public override string ToString()
		{
			var parts = new string[Count];
			for (int i = 0; i < parts.Length; ++i)
			{
				parts[i] = _values[i].Type + ":" + _values[i].Value;
			}
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
