/*
 * Indexes tiles by map position alongside the base remote-object collection, so lookups by
 * position go through _tileMap. GetOrCreate can make placeholder tiles that exist only in the
 * position map. When data for that position arrives later, CreateObject syncs the existing
 * instance instead of making a new one, so references handed out earlier stay valid. Removal and
 * disposal keep the position map in step with the base collection's removal callback.
 */
using PrineFen.Foundation;
using System.Collections.Generic;
using System.Linq;
using TileId = PrineFen.Foundation.ImmutablePoint2<int>;

namespace Garrolor.Game
{
	public abstract class TileInfoCollection
		: RemoteObjectCollection<TileInfo, TileInfoData>, IReadOnlyCollection<TileId, TileInfo>
	{
		private const int _capacity = 4 * 1024;

		private TileIdRect _maxRect;
		public TileIdRect MaxRect { get { return _maxRect; } }

		/// <summary>
		/// Uses TileId.EqualityComparer so that points with equal coordinates map to the same
		/// entry.
		/// </summary>
		private Dictionary<TileId, TileInfo> _tileMap = new Dictionary<TileId, TileInfo>(_capacity, TileId.EqualityComparer);

		protected TileInfoCollection(TileIdRect maxRect)
			: base(_capacity)
		{
			_maxRect = maxRect;
		}

		/// <summary>
		/// Never returns null. A missing position inside MaxRect yields an Undefined tile and one
		/// outside yields an Unreachable tile; either is stored, so a second call returns the same
		/// instance.
		/// </summary>
		public TileInfo GetOrCreate(TileId position)
		{
			TileInfo tile;
			if (_tileMap.TryGetValue(position, out tile))
			{
				return tile;
			}
			if (_maxRect.Contains(position))
			{
				return CreateTile(position, TileTypeId.Undefined);
			}
			else
			{
				return CreateTile(position, TileTypeId.Unreachable);
			}
		}

		/// <summary>
		/// The map entry is dropped first; RemoveObject may then trigger OnObjectRemoved, whose
		/// second removal from the map does nothing.
		/// </summary>
		public bool Remove(TileId position)
		{
			TileInfo tile;
			if (_tileMap.TryGetValue(position, out tile))
			{
				_tileMap.Remove(position);
				return RemoveObject(tile);
			}
			return false;
		}

		public bool Contains(TileId position)
		{
			return _tileMap.ContainsKey(position);
		}

		/// <summary>
		/// Disposes every tile in the position map and empties it; this method does not touch the
		/// base collection's own contents.
		/// </summary>
		public void Clear()
		{
			foreach (var item in _tileMap.Values)
			{
				item.Dispose();
			}
			_tileMap.Clear();
		}

		/// <summary>
		/// Reuses a tile already at data.Position, such as a placeholder from GetOrCreate, by
		/// syncing it with the new data and timestamp.
		/// </summary>
		protected override TileInfo CreateObject(TileInfoData data, long timestamp)
		{
			TileInfo tile;
			if (_tileMap.TryGetValue(data.Position, out tile))
			{
				tile.Sync(data, timestamp);
			}
			else
			{
				tile = new TileInfo(this as TileMap, data, timestamp);
				_tileMap.Add(tile.Position, tile);
			}
			return tile;
		}

		protected override void OnObjectRemoved(TileInfo obj)
		{
			_tileMap.Remove(obj.Position);
			base.OnObjectRemoved(obj);
		}

		#region IReadOnlyCollection<TileId, TileInfo>

		public TileInfo this[TileId position]
		{
			// Throws KeyNotFoundException for an unknown position; GetValue returns null instead.
			get { return _tileMap[position]; }
		}

		public TileInfo GetValue(TileId position)
		{
			TileInfo value;
			if (_tileMap.TryGetValue(position, out value))
			{
				return value;
			}
			return null;
		}

		public bool TryGetValue(TileId position, out TileInfo tile)
		{
			return _tileMap.TryGetValue(position, out tile);
		}

		public bool ContainsKey(TileId position)
		{
			return _tileMap.ContainsKey(position);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			// Setting the map to null makes a repeated Dispose skip the tile loop.
			if (_tileMap != null)
			{
				foreach (var item in _tileMap.Values)
				{
					item.Dispose();
				}
				_tileMap.Clear();
				_tileMap = null;
			}
			base.Dispose(disposing);
		}

		private TileInfo CreateTile(TileId tileId, TileTypeId tileType)
		{
			var tile = new TileInfo(this as TileMap, tileId, tileType);
			_tileMap.Add(tileId, tile);
			return tile;
		}
	}
}
