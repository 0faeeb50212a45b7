/*
 * Client views of map signs and bonus chests, kept in step with server data. Each object wraps its
 * data record, which SyncState replaces whole, and turns the stored tile id into a map position
 * through the shared TileMap. The two collections build these objects from incoming data and find
 * them by position or by tile id, each by a linear scan.
 */
namespace Garrolor.Game
{
	public interface IMapSign : IRemoteObjectInstance
	{
		TileId Position { get; }
		int OwnerUserId { get; }
		UserGroupId Recipient { get; }
		string Text { get; }
	}

	public interface IBonusChest : IRemoteObjectInstance
	{
		int TileId { get; }
		TileId Position { get; }
		RewardInfo Reward { get; }
	}

	public interface IBonusChestCollection : IRemoteObjectEvents<IBonusChest>
	{
		IBonusChest this[TileId position] { get; }
	}

	public sealed class MapSign : RemoteObject, IMapSign
	{
		private readonly TileMap _map;
		private MapSignData _data;

		/// <summary>
		/// Worked out on every read from the tile id, so the position comes from the current map.
		/// </summary>
		public TileId Position { get { return _map.GetPosition(_data.TileId); } }
		public int OwnerUserId { get { return _data.OwnerUserId; } }
		public UserGroupId Recipient { get { return _data.Recipient; } }
		public string Text { get { return _data.Text; } }

		internal MapSign(TileMap map, MapSignData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			// The whole record is swapped, and the getters read the new values from then on.
			_data = (MapSignData)data;
		}
	}

	public sealed class BonusChest : RemoteObject, IBonusChest
	{
		private readonly TileMap _map;
		private BonusChestData _data;

		public int TileId { get { return _data.TileId; } }
		public TileId Position { get { return _map.GetPosition(_data.TileId); } }
		public RewardInfo Reward { get { return _data.Reward; } }

		internal BonusChest(TileMap map, BonusChestData data, long timestamp)
			: base(data, timestamp)
		{
			_map = map;
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			_data = (BonusChestData)data;
		}
	}

	public sealed class MapSignCollection : RemoteObjectCollection<IMapSign, MapSignData>
	{
		private readonly TileMap _map;

		internal MapSignCollection(TileMap map)
			: base(64)
		{
			_map = map;
		}

		/// <summary>
		/// Returns the first sign whose position equals the given one, or null; any later sign on
		/// the same tile is never returned.
		/// </summary>
		public IMapSign SelectOne(TileId position)
		{
			foreach (var sign in this)
			{
				if (sign.Position == position)
				{
					return sign;
				}
			}
			return null;
		}

		/// <summary>
		/// Factory the base collection calls for new data; every sign shares this collection's map.
		/// </summary>
		protected override IMapSign CreateObject(MapSignData data, long timestamp)
		{
			return new MapSign(_map, data, timestamp);
		}
	}

	public sealed class BonusChestCollection : RemoteObjectCollection<IBonusChest, BonusChestData>, IBonusChestCollection
	{
		private readonly TileMap _map;

		internal BonusChestCollection(TileMap map)
			: base(64)
		{
			_map = map;
		}

		/// <summary>
		/// Linear search by tile id; returns null when no chest has that tile.
		/// </summary>
		public IBonusChest GetBonusChest(int tileId)
		{
			foreach (var chest in this)
			{
				if (chest.TileId == tileId)
				{
					return chest;
				}
			}
			return null;
		}

		// The chest on the tile at the position, if any.
		public IBonusChest this[TileId position]
		{
			get
			{
				// A position with no tile in the map gives null.
				var tile = _map.GetValue(position);
				return tile != null ? GetBonusChest(tile.Id) : null;
			}
		}

		protected override IBonusChest CreateObject(BonusChestData data, long timestamp)
		{
			return new BonusChest(_map, data, timestamp);
		}
	}
}
