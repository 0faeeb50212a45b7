/*
 * Adds a per-tile index to a remote-object collection of units: each position maps to the units
 * there, keyed by unit id. The add and remove callbacks keep the index in step with the
 * collection. Position moves must be reported through OnUnitPositionWillChange while the unit
 * still holds its old position, because the old bucket is found from unit.Position. Select answers
 * tile queries from this index and owner queries by scanning every unit.
 */
using PrineFen.Foundation;
using System.Collections.Generic;
using TileId = PrineFen.Foundation.ImmutablePoint2<int>;

namespace Garrolor.Game
{
	public abstract class UnitCollection<T, TData>
		: RemoteObjectCollection<T, TData>, IUnitCollection<T>
		where T : RemoteObject, IUnit
		where TData : RemoteObjectData
	{
		/// <summary>
		/// Emptied buckets are left in place rather than removed.
		/// </summary>
		private Dictionary<TileId, Dictionary<int, T>> _unitTileMap = new Dictionary<TileId, Dictionary<int, T>>(128, TileId.EqualityComparer);

		private ReadOnlyList<T> _unitListEmpty = new ReadOnlyList<T>(new List<T>());

		protected UnitCollection() : base(256) { }

		/// <summary>
		/// Must run before the unit's Position is updated, because the old bucket is looked up from
		/// the current position. Adding to the new bucket throws if the id is already in it.
		/// </summary>
		internal void OnUnitPositionWillChange(T unit, TileId newPosition)
		{
			Dictionary<int, T> map;
			if (_unitTileMap.TryGetValue(unit.Position, out map))
			{
				map.Remove(unit.Id);
			}
			if (_unitTileMap.TryGetValue(newPosition, out map))
			{
				map.Add(unit.Id, unit);
			}
			else
			{
				_unitTileMap.Add(newPosition, new Dictionary<int, T>()
				{
					{ unit.Id, unit },
				});
			}
		}

		protected override void OnObjectAdded(T obj)
		{
			Dictionary<int, T> map;
			if (_unitTileMap.TryGetValue(obj.Position, out map))
			{
				// Skips a unit that is already indexed, for example one placed here by
				// OnUnitPositionWillChange while its constructor set its position.
				if (!map.ContainsKey(obj.Id))
				{
					map.Add(obj.Id, obj);
				}
			}
			else
			{
				_unitTileMap.Add(obj.Position, new Dictionary<int, T>()
				{
					{ obj.Id, obj }
				});
			}
			base.OnObjectAdded(obj);
		}

		protected override void OnObjectRemoved(T obj)
		{
			Dictionary<int, T> map;
			if (_unitTileMap.TryGetValue(obj.Position, out map))
			{
				map.Remove(obj.Id);
			}
			base.OnObjectRemoved(obj);
		}

		// Whether the unit is this collection's object of its id.
		public bool Contains(T unit)
		{
			T known;
			return unit != null && TryGetValue(unit.Id, out known) && known == unit;
		}

		/// <summary>
		/// Returns a new list copied from the bucket, so later moves do not change the result; a
		/// position with no bucket shares one empty list.
		/// </summary>
		public ReadOnlyList<T> Select(TileId position)
		{
			Dictionary<int, T> map;
			if (_unitTileMap.TryGetValue(position, out map))
			{
				return new ReadOnlyList<T>(new List<T>(map.Values));
			}
			return _unitListEmpty;
		}

		/// <summary>
		/// A linear scan over every unit, e.g. three groups with owners 5, 7 and 5 give two results
		/// for userId 5.
		/// </summary>
		public ReadOnlyList<T> Select(int userId)
		{
			if (Count > 0)
			{
				var list = new List<T>();
				foreach (var obj in this)
				{
					if (obj.UserId == userId)
					{
						list.Add(obj);
					}
				}
				return new ReadOnlyList<T>(list);
			}
			return _unitListEmpty;
		}

		protected override void Dispose(bool disposing)
		{
			_unitTileMap.Clear();
			base.Dispose(disposing);
		}
	}
}
